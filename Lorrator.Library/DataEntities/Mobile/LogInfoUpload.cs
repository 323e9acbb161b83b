using System;

namespace Lorrator.Library.DataEntities.Mobile
{
    /// <summary>
    /// One log record as the mobile app sends it.
    /// </summary>
    public class LogInfoUpload
    {
        public UInt32 TimeStamp { get; set; }

        public string Reference { get; set; }

        public string Identifier { get; set; }

        public LogInfoFromMobile LogInfo { get; set; }
    }
}
