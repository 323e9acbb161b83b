using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Device information when it is "live" being tested.
	/// </summary>
	[Serializable]
	public class DeviceTesting : DeviceID
	{
		/// <summary>
		/// Progress of the test that is running on the device.
		/// </summary>
		public double PercentageComplete { get; set; }
	}
}
