/*
 * Carries a Start and Total alongside mobile-side log records; LogInfoUploadHelper.Convert maps it
 * to the database-side UploadInfo.
 */
using Lorrator.Library.DataEntities.Mobile;
using System.Collections.Generic;

namespace Lorrator.UploadLibrary.FromMobile
{
    public class UploadInfo
    {
        public int Start { get; set; }

        public int Total { get; set; }

        public List<LogInfoUpload> LogInfoList { get; set; }
    }
}
