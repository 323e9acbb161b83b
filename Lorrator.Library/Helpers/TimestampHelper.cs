using System;

namespace Lorrator.Library.Helpers
{
    public static class TimestampHelper
    {
        /// <summary>
        /// Reads a device timestamp, seconds since 1970-01-01 UTC, as local time.
        /// </summary>
        public static DateTime Convert(UInt32 timestamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;
        }
    }
}
