namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Used to service when a device should move from one address to another.
	/// </summary>
	public class StatusAddressChangeRequest
	{
		/// <summary>
		/// The new address the device with this hardware address should move to.
		/// </summary>
		public string Address { get; set; }
		public string HardwareAddress { get; set; }
    }
}
