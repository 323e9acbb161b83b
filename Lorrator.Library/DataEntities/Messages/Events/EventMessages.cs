using System;

namespace Lorrator.Library.DataEntities.Messages.Events
{
    /// <summary>
    /// An event's text and, where one caused it, the exception.
    /// </summary>
    public abstract class EventMessage
    {
        public string Text { get; set; }

        public Exception Exception { get; set; }
    }

    public class EventDebugMessage : EventMessage
    {
    }

    public class EventInfoMessage : EventMessage
    {
    }

    public class EventErrorMessage : EventMessage
    {
    }
}
