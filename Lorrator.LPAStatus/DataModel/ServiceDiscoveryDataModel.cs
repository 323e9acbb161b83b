/*
 * Starts service discovery for the non-MQTT mode by handing a ServiceDiscoveryThread a
 * configuration built here.
 */
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Controller;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor;
using Lorrator.LPAServiceDiscoveryLibrary;

namespace Lorrator.LPAStatus.DataModel
{
    public class ServiceDiscoveryDataModel
    {
        #region Properties

        public ServiceDiscoveryThread ServiceDiscoveryThread { get; private set; }

        #endregion Properties

        internal ServiceDiscoveryDataModel()
        {
            // Listens on port 50006 and transmits on 50005 over the client network interfaces
            // listed by ClientNICsHelper. The thread is created as soon as the model is built.
            var configuration = new ServiceDiscoveryConfiguration()
            {
                ListenPort = 50006,
                TransmitPort = 50005,
                NICs = ClientNICsHelper.ClientNICs()
            };

            this.ServiceDiscoveryThread = new ServiceDiscoveryThread(configuration);
        }
    }
}
