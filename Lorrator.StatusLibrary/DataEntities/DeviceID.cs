using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	/// <summary>
	/// Device ID used to topic device without all the rest of the fields.
	/// This is used to determine which device we are utilising.
	/// </summary>
	[Serializable]
	public class DeviceID
	{
		/// <summary>
		/// How the device is reached; Address and HardwareAddress are read in light of this.
		/// </summary>
		public enum ConnectionType
		{
			Network, Serial, MQTT
		}

		/// <summary>
		/// Shared by the derived device messages so one device can be picked out without the full
		/// record.
		/// </summary>
		public string HardwareAddress { get; set; }
		public string Address { get; set; }
		public string Identifier { get; set; }
		public ConnectionType Connection { get; set; }
    }
}
