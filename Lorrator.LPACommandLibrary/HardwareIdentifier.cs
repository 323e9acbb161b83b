namespace Lorrator.LPACommandLibrary
{
    /// <summary>
    /// Base Hardware Identifier
    /// </summary>
    public class HardwareIdentifier
    {
        // Portion of every command from the LPA, however not being checked against
        public ushort MachineSerialNumber { get; set; }
                
        /// <summary>
        /// The parameterless constructor leaves MachineSerialNumber at zero until a caller sets it.
        /// </summary>
        public HardwareIdentifier()
        {
        
        }
    }
}
