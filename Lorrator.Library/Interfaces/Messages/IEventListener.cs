using Lorrator.Library.DataEntities.Messages.Events;

namespace Lorrator.MODTCPLibrary.Interfaces.Messages
{
    /// <summary>
    /// Receives the debug, information and error events that a part reports.
    /// </summary>
    public interface IEventListener
    {
        void ProcessDebug(EventDebugMessage message);

        void ProcessInfo(EventInfoMessage message);

        void ProcessError(EventErrorMessage message);
    }
}
