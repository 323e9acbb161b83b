/*
 * Called once at thread start to supply the controller's status talker and connection listener.
 */
namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces
{
    public interface IDiscoveryStartingListener
    {
        IStatusTalker DiscoveryStarting(out IConnectionListener connectionListener);
    }
}
