namespace Lorrator.LPACommandLibrary
{
    // Set/Request Test Duration for the LPA or test Monitor
    public class TestDuration : HardwareIdentifier
    {
        /// <summary>
        /// A ushort caps the duration at 65535 seconds; zero is not rejected here.
        /// </summary>
        public ushort DurationInSeconds { get; set; }

        public TestDuration()
        {
        
        }
    }
}
