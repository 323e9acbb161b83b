using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Controller;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.LPAStatus.MQTTCommsProcessor;

namespace Lorrator.LPAStatus.DataModel
{
    public static class DataModelLocator
    {
        public static ServiceDiscoveryDataModel ServiceDiscoveryDataModel { get; set; }

        public static ServiceStatusDataModel ServiceStatusDataModel { get; set; }

        public static MessageServiceStatusDataModel MessageServiceStatusDataModel { get; set; }

        public static MessageClientStatusDataModel MessageClientStatusDataModel { get; set; }

        public static MQTTStatusDataModel MQTTStatusDataModel { get; set; }

        /// <summary>
        /// With a readable configuration file the MQTT path is used; otherwise it falls back to
        /// network service discovery and starts the status comms thread.
        /// </summary>
        public static void CreateInstance()
        {
            MQTTStatusClientConfiguration configuration = null;
            try
            {
                string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                string filename = System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(assemblyPath),
                    "MQTTStatusClientConfiguration.xml");

                if (System.IO.File.Exists(filename))
                {
                    configuration = TP.Library.Helpers.XmlHelper.Read(filename, typeof(MQTTStatusClientConfiguration)) as MQTTStatusClientConfiguration;
                    // A plain-text configuration is encrypted and written to EncryptFilename, with
                    // that name cleared first so it is not stored in the written file.
                    if (!configuration.ConnectionInformation.Encrypted)
                    {
                        Lorrator.Library.Helpers.ConfigurationSafeHelper.Encrypt(configuration.ConnectionInformation, flipText);

                        if (configuration.ConnectionInformation.Encrypted)
                        {
                            string encryptedFilename = configuration.ConnectionInformation.EncryptFilename;
                            configuration.ConnectionInformation.EncryptFilename = null;
                            try
                            {
                                TP.Library.Helpers.XmlHelper.Write(encryptedFilename, configuration);
                            }
                            catch (System.Exception e)
                            {
                                // The file stays as it was; the decryption below still runs.
                                System.Diagnostics.Trace.WriteLine("Encrypted configuration not written: " + e.Message);
                            }
                        }
                    }

                    // The in-memory copy is always decrypted before use, whether or not the file
                    // was just encrypted.
                    Lorrator.Library.Helpers.ConfigurationUnsafeHelper.Decrypt(configuration.ConnectionInformation, flipText);
                }
            }
            catch
            {
            }

            if (configuration == null)
            {
                ServiceDiscoveryDataModel = new ServiceDiscoveryDataModel();
                ServiceStatusDataModel = new ServiceStatusDataModel(true);
            }
            else
            {
                MQTTStatusDataModel = new MQTTStatusDataModel(configuration);
                ServiceStatusDataModel = new ServiceStatusDataModel(false);
            }
            MessageServiceStatusDataModel = new MessageServiceStatusDataModel();
            MessageClientStatusDataModel = new MessageClientStatusDataModel();
        }

        static string flipText = "<CONFIGURATION_KEY_PLACEHOLDER>";
    }
}
