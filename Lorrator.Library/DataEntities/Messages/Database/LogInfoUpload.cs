using System;

namespace Lorrator.Library.DataEntities.Messages.Database
{
    /// <summary>
    /// One stored log record: the device timestamp (seconds since 1970-01-01 UTC), the test
    /// reference, the machine identifier and the record's values; LogInfo is null for an empty slot.
    /// </summary>
    [Serializable]
    public class LogInfoUpload
    {
        public UInt32 TimeStamp { get; set; }

        public string Reference { get; set; }

        public string Identifier { get; set; }

        public LogInfo LogInfo { get; set; }
    }
}
