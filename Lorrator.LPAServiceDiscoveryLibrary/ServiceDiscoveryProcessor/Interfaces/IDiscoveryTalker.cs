/*
 * Lets the host report lost service comms, which restarts broadcast discovery through the action
 * queue.
 */
namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces
{
    public interface IDiscoveryTalker
    {
        void LostCommsToService();
    }
}
