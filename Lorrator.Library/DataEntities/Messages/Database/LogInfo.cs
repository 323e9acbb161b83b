using System;

namespace Lorrator.Library.DataEntities.Messages.Database
{
    /// <summary>
    /// The values of one test: RH and temperature are null when there was no reading.
    /// </summary>
    [Serializable]
    public class LogInfo
    {
        public int TestNumber { get; set; }

        public int State { get; set; }

        public int[] Count { get; set; }

        public double? RHValue { get; set; }

        public double? TemperatureValue { get; set; }

        public UInt32 TestMode { get; set; }

        public int TestTime { get; set; }

        public int Flow { get; set; }

        public int LEDLevel { get; set; }
    }
}
