/*
 * Serializable status snapshot for one device, adding counts, three alarm levels, temperature,
 * humidity and battery state to the inherited identity fields.
 */
using System;
using System.Xml.Serialization;

namespace Lorrator.StatusLibrary.DataEntities
{
	[Serializable]
	public class DeviceStatus : DeviceID
	{
		public DateTime? LastResultTime { get; set; }
		public int[] Counts { get; set; }
		public HardwareAlarm.AlarmType CountAlarm { get; set; }
		public HardwareAlarm.AlarmType WaterAlarm { get; set; }
		public HardwareAlarm.AlarmType TemperatureAlarm { get; set; }
		public double Temperature { get; set; }
		public double RH { get; set; }
		public bool BatteryFailure { get; set; }
		/// <summary>
		/// XmlIgnore leaves this flag and TestDuration out of XmlSerializer output and input, so
		/// they are not carried in the XML form.
		/// </summary>
		[XmlIgnore]
		public bool CreateNewDevice { get; set; }
		[XmlIgnore]
		public int? TestDuration { get; set; }
	}
}
