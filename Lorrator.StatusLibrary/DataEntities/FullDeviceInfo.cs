/*
 * Serializable flat record that combines a device's identity, connection state, latest counts and
 * test progress with its alarm levels and sensor readings in a single object.
 */
using System;

namespace Lorrator.StatusLibrary.DataEntities
{
	[Serializable]
	public class FullDeviceInfo
	{
		public string ID { get; set; }
		public string HardwareAddress { get; set; }
		public string Address { get; set; }
		public string DeviceType { get; set; }
		/// <summary>
		/// Uses DeviceState's enum, so this value can be copied straight to or from
		/// DeviceState.State.
		/// </summary>
		public DeviceState.ConnectionState State { get; set; }
		public DateTime? LastResultTime { get; set; }
		public int[] Counts { get; set; }
		public double PercentageComplete { get; set; }
		public int TestDuration { get; set; }
		public HardwareAlarm.AlarmType ContaminationAlarm { get; set; }
		public HardwareAlarm.AlarmType WatertAlarm { get; set; }
		public HardwareAlarm.AlarmType TemperatureAlarm { get; set; }
		public double Temperature { get; set; }
		public double RH { get; set; }
		public bool BatteryFailure { get; set; }
	}
}
