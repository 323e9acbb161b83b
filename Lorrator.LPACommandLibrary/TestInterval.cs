/*
 * Holds an unsigned interval value plus the inherited machine serial number.
 */
namespace Lorrator.LPACommandLibrary
{
    public class TestInterval :HardwareIdentifier
    {
        public uint Interval { get; set; }

        public TestInterval()
        {
        
        }
    }
}
