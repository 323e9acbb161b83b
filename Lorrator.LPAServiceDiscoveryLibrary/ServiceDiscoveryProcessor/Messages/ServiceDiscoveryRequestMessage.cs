/*
 * Names the broadcast address and port for one request; the sender builds the payload itself, and
 * that payload carries ListenPort.
 */
using System.Net;

namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Messages
{
    class ServiceDiscoveryRequestMessage
    {        
        public IPAddress Destination { get; set; }

        public ushort Port { get; set; }

        public ServiceDiscoveryRequestMessage()
        {
        }
    }
}
