/*
 * Carries one test result for publishing: serial and test numbers, the date and reference as text,
 * eight counts and an optional RH and temperature.
 */
namespace Lorrator.Library.MQTT
{
    /// <summary>
    /// One result published as JSON; the member names are the JSON names.
    /// </summary>
    public class MQTTJSON
    {
        public int SerialNumber { get; set; }

        public int TestNumber { get; set; }

        public string TestDateTime { get; set; }

        public string TestReference { get; set; }

        /// <summary>
        /// The eight count fields are plain ints that cannot be null, unlike RH and Temperature.
        /// </summary>
        public int count4 { get; set; }

        public int count6 { get; set; }

        public int count14 { get; set; }

        public int count21 { get; set; }

        public int count25 { get; set; }

        public int count38 { get; set; }

        public int count50 { get; set; }

        public int count70 { get; set; }

        public double? RH { get; set; }

        public double? Temperature { get; set; }
    }
}
