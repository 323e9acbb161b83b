using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Device address, used when attempting connection to a device.
	/// </summary>
	[Serializable]
	public class DeviceAddress : DeviceID
	{
		/// <summary>
		/// Carried with the address so the test length is known at connect time.
		/// </summary>
		public int TestDuration { get; set; }
		public DateTime? DisconnectedTime { get; set; }
		public string DeviceType { get; set; }
	}
}
