namespace Lorrator.Library.DataEntities.Mobile
{
    /// <summary>
    /// A test's values as the mobile app sends them: RH and Temperature in hundredths,
    /// Int32.MinValue meaning no reading.
    /// </summary>
    public class LogInfoFromMobile
    {
        public int TestNumber { get; set; }

        public int State { get; set; }

        public int[] Count { get; set; }

        public int RH { get; set; }

        public int Temperature { get; set; }

        public int TestMode { get; set; }

        public int TestTime { get; set; }

        public int Flow { get; set; }

        public int LEDLevel { get; set; }
    }
}
