namespace Lorrator.Library.DataEntities
{
    /// <summary>
    /// How to reach an MQTT broker. While Encrypted is true, UserName and Password hold their
    /// encrypted form; EncryptFilename names the file the encrypted settings are written to.
    /// </summary>
    public class ConnectionInformation
    {
        public string Broker { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Root { get; set; }

        public bool Encrypted { get; set; }

        public string EncryptFilename { get; set; }
    }
}
