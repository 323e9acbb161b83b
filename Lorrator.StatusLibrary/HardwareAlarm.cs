/*
 * Pairs a hardware sensor category with an alarm level; the category is fixed at construction,
 * while the level can change afterwards.
 */
namespace Lorrator.StatusLibrary
{
	public class HardwareAlarm
	{
		public HardwareType Hardware { get; private set; }
		public AlarmType Alarm { get; set; }

		public enum HardwareType
		{
			Contamination, Water, Temperature, Battery
		}

		public enum AlarmType
		{
			None, Low, High, Unknown
		}

		/// <summary>
		/// The alarm level starts at None.
		/// </summary>
		public HardwareAlarm(HardwareType hardware)
		{
			Hardware = hardware;
			Alarm = AlarmType.None;
		}

		public HardwareAlarm(HardwareType hardware, AlarmType alarm)
		{
			Hardware = hardware;
			Alarm = alarm;
		}
	}
}
