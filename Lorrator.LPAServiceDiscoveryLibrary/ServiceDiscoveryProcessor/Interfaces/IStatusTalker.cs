/*
 * Receives the first accepted discovery response; broadcasting then stops until comms are lost.
 */
using Lorrator.Library.Discovery.Protocols;

namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces
{
    public interface IStatusTalker
    {
        void DiscoveredServer(NetworkDiscoveryResponseMessage response);
    }
}
