/*
 * Serializable database-side counterpart of the mobile UploadInfo, holding Start, Total and
 * converted log records.
 */
using Lorrator.Library.DataEntities.Messages.Database;
using System;
using System.Collections.Generic;

namespace Lorrator.UploadLibrary
{

    [Serializable]
    public class UploadInfo
    {
        public int Start { get; set; }

        public int Total { get; set; }

        public List<LogInfoUpload> LogInfoList { get; set; }
    }
}
