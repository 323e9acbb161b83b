/*
 * Converts alarm levels to and from localized display strings held in MLString fields. ToText and
 * FromText cover None, Low and High. The Unavailable variants also handle Unknown by checking for
 * it first and passing every other value on to the plain methods.
 */
using TP.Library.MultiLingual;

namespace Lorrator.StatusLibrary.Helpers
{
	/// <summary>
	/// Helper methods for converting the AlarmType into text and text in to an
	/// AlarmType.
	/// </summary>
	[MLClass]
	public class AlarmTypeHelper
	{
		public readonly static MLString CountAlarmText = new MLString("Count");
		public readonly static MLString WaterAlarmText = new MLString("Water");
		public readonly static MLString TemperatureAlarmText = new MLString("Temperature");

		public readonly static MLString AlarmNone = new MLString("OK");
		public readonly static MLString AlarmLow = new MLString("Warning");
		public readonly static MLString AlarmHigh = new MLString("Alarm");
		public readonly static MLString AlarmUnavailable = new MLString("Unavailable");

		public static string ToText(HardwareAlarm.AlarmType alarm)
		{
			string text = string.Empty;
			switch(alarm)
			{
				case HardwareAlarm.AlarmType.None:
					text = AlarmNone.Text;
					break;
				case HardwareAlarm.AlarmType.Low:
					text = AlarmLow.Text;
					break;
				case HardwareAlarm.AlarmType.High:
					text = AlarmHigh.Text;
					break;
				// Unknown and any other value leave the text empty, so Unknown does not round-trip
				// through FromText, which turns empty text into High.
				default:
					break;
			}

			return text;
		}

		public static string ToTextUnavailable(HardwareAlarm.AlarmType alarm)
		{
			string text;
			if(alarm == HardwareAlarm.AlarmType.Unknown)
			{
				text = AlarmUnavailable.Text;
			}
			else
			{
				text = ToText(alarm);
			}

			return text;
		}

		public static HardwareAlarm.AlarmType FromTextUnavailable(string text)
		{
			HardwareAlarm.AlarmType type;

			// Unknown has to be matched here first, because FromText would map the Unavailable
			// text to High.
			if(text == AlarmUnavailable.Text)
			{
				type = HardwareAlarm.AlarmType.Unknown;
			}
			else
			{
				type = FromText(text);
			}

			return type;
		}

		public static HardwareAlarm.AlarmType FromText(string text)
		{
			// High is the fallback, so any text that matches neither the None text nor the Low
			// text becomes High, including empty or null text; for example, the High text and
			// "xyz" both give High.
			HardwareAlarm.AlarmType type = HardwareAlarm.AlarmType.High;

			if(text == AlarmNone.Text)
			{
				type = HardwareAlarm.AlarmType.None;
			}
			else if(text == AlarmLow.Text)
			{
				type = HardwareAlarm.AlarmType.Low;
			}

			return type;
		}
	}
}
