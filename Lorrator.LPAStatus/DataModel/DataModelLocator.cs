/*
 * Builds the application's static data models once, choosing the transport by whether
 * MQTTStatusClientConfiguration.xml beside the executing assembly can be read. If the file's
 * connection information is not yet marked encrypted, it is encrypted with flipText and written to
 * the file named by its EncryptFilename. The connection information is then decrypted in memory
 * for use. With a configuration, an MQTT data model is built and the service status model runs
 * without its own comms thread. Without one, service discovery is started and the status model
 * starts a StatusCommsThread. Both message status models are created in either case.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Lorrator.Library.Helpers;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Controller;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.LPAStatus.MQTTCommsProcessor;
using TP.Library.Helpers;

namespace Lorrator.LPAStatus.DataModel
{
    public static class DataModelLocator
    {
        public static ServiceDiscoveryDataModel ServiceDiscoveryDataModel { get; set; }

        public static ServiceStatusDataModel ServiceStatusDataModel { get; set; }

        public static MessageServiceStatusDataModel MessageServiceStatusDataModel { get; set; }

        public static MessageClientStatusDataModel MessageClientStatusDataModel { get; set; }

        public static MQTTStatusDataModel MQTTStatusDataModel { get; set; }

        public static void CreateInstance()
        {
            MQTTStatusClientConfiguration configuration = null;
            try
            {
                string assemblyPath = Assembly.GetExecutingAssembly().Location;
                string filename = Path.Combine(
                    Path.GetDirectoryName(assemblyPath),
                    "MQTTStatusClientConfiguration.xml");

                if (File.Exists(filename))
                {
                    configuration = XmlHelper.Read(filename, typeof(MQTTStatusClientConfiguration)) as MQTTStatusClientConfiguration;
                    if (!configuration.ConnectionInformation.Encrypted)
                    {
                        ConfigurationSafeHelper.Encrypt(configuration.ConnectionInformation, flipText);

                        // Encrypt can leave Encrypted false. In that case nothing is written, and
                        // Decrypt below is still called.
                        if (configuration.ConnectionInformation.Encrypted)
                        {
                            string encryptedFilename = configuration.ConnectionInformation.EncryptFilename;
                            // Cleared before writing, so the saved file does not carry the target
                            // filename. The in-memory configuration loses it as well.
                            configuration.ConnectionInformation.EncryptFilename = null;
                            try
                            {
                                XmlHelper.Write(encryptedFilename, configuration);
                            }
                            catch (Exception e)
                            {
                                // The file stays as it was; the decryption below still runs.
                                Trace.WriteLine("Encrypted configuration not written: " + e.Message);
                            }
                        }
                    }

                    // Called for every file that was read, both for files that arrived encrypted
                    // and for ones encrypted just above.
                    ConfigurationUnsafeHelper.Decrypt(configuration.ConnectionInformation, flipText);
                }
            }
            catch
            {
            }

            // Null here means the file was missing or an exception was thrown before configuration
            // was assigned. The empty catch above swallows all such errors.
            if (configuration == null)
            {
                ServiceDiscoveryDataModel = new ServiceDiscoveryDataModel();
                // True makes the status model create its own StatusCommsThread. In this mode
                // MQTTStatusDataModel is left unassigned by this method.
                ServiceStatusDataModel = new ServiceStatusDataModel(true);
            }
            else
            {
                MQTTStatusDataModel = new MQTTStatusDataModel(configuration);
                // False leaves StatusCommsThread null, because results arrive through
                // MQTTCommsController calling ServiceStatusDataModel.Update.
                // ServiceDiscoveryDataModel is left unassigned by this method.
                ServiceStatusDataModel = new ServiceStatusDataModel(false);
            }
            MessageServiceStatusDataModel = new MessageServiceStatusDataModel();
            MessageClientStatusDataModel = new MessageClientStatusDataModel();
        }

        /// <summary>
        /// Key passed to both ConfigurationSafeHelper.Encrypt and ConfigurationUnsafeHelper.Decrypt
        /// above.
        /// </summary>
        static string flipText = "<CONFIGURATION_KEY_PLACEHOLDER>";
    }
}
