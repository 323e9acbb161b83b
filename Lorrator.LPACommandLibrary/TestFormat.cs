/*
 * Holds a chosen test format plus the inherited machine serial number.
 */
namespace Lorrator.LPACommandLibrary
{
    public class TestFormat : HardwareIdentifier
    {
        /// <summary>
        /// Starts as ISO4406_1999, the enum's zero value.
        /// </summary>
        public FormatType Format { get; set; }

        public enum FormatType
        {
            ISO4406_1999,
            NAS1638,
            AS4059E_Table,
            AS4059E_Table_1,
            ISO11218
        }

        public TestFormat()
        {
        
        }
    }
}
