/*
 * Holds the UDP listen and transmit ports and the optional interface names read by discovery.
 */
using System.Collections.Generic;

namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Controller
{
    public class ServiceDiscoveryConfiguration
    {
        public ushort ListenPort { get; set; }

        public ushort TransmitPort { get; set; }

        public List<string> NICs { get; set; }
    }
}
