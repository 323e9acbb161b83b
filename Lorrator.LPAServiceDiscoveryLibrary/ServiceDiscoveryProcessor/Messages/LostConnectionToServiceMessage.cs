/*
 * Empty marker queued by LostCommsToService; on receiving it, the controller resumes broadcasting
 * at once.
 */
namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Messages
{
    class LostConnectionToServiceMessage
    {
        public LostConnectionToServiceMessage()
        { }
    }
}
