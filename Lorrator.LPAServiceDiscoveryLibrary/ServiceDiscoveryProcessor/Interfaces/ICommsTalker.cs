/*
 * Sends one discovery request; the controller calls it once per broadcast address in turn.
 */
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Messages;

namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces
{
    interface ICommsTalker
    {
        void Send(ServiceDiscoveryRequestMessage message);
    }
}
