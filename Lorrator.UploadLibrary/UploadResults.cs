/*
 * Writes a batch of log records to a CSV file named from a base path, optional prefix and
 * identifier, then optionally a .cnt file holding the record count, and finally an empty .rdy
 * file. LogLine formats each record into a row matching the header columns. Failures are caught
 * and passed to EventListener when one is set; otherwise they are dropped.
 */
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.Helpers;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Lorrator.UploadLibrary
{
    public class UploadResults
    {
        public IEventListener EventListener { get; set; }

        /// <summary>
        /// Prepended to each file name as plain text with no separator added, so it must end with
        /// one to name a directory.
        /// </summary>
        private string path;

        public UploadResults(string path)
        {
            this.path = path;
        }

        public void GenerateCSV(Guid identifier, List<LogInfoUpload> logInfoList, String prefix = null, bool generateCntFile = true)
        {
            // A null or empty list writes no files at all, not even .rdy.
            if (logInfoList != null && logInfoList.Count > 0)
            {
                try
                {
                    if (prefix == null) prefix = String.Empty;

                    string filenamePrefix = String.Format("{0}{1}{2}", path, prefix, identifier);

                    using (StreamWriter outputFile = File.CreateText(String.Format("{0}.csv", filenamePrefix)))
                    {
                        string[] ISOs = { "4", "6", "14", "21", "25", "38", "50", "68" };
                        // The header ends with a comma before the TotalCount names, which each
                        // begin with one, leaving an unnamed empty column; LogLine's lone comma
                        // fills it, so both must change together.
                        StringBuilder stringBuilder = new StringBuilder("\"Machine\",\"TestNumber\",\"Type\",\"DateTime\",\"TestRef\",\"ISO_Code\",\"ISO4\",\"ISO6\",\"ISO14\",");
                        foreach (var iso in ISOs)
                        {
                            stringBuilder.AppendFormat(",\"TotalCount{0}\"", iso);
                        }
                        stringBuilder.Append(",\"RH\",\"Temperature\"");
                        outputFile.WriteLine(stringBuilder.ToString());

                        foreach (LogInfoUpload logInfo in logInfoList)
                        {
                            outputFile.WriteLine(LogLine(logInfo));
                        }
                    }

                    if (generateCntFile)
                    {
                        using (StreamWriter outputFile = File.CreateText(String.Format("{0}.cnt", filenamePrefix)))
                        {
                            outputFile.WriteLine(logInfoList.Count);
                        }
                    }


                    // Created last, after the other files are closed, so its presence signals that
                    // the .csv and any .cnt are complete; it is skipped if an earlier step throws.
                    File.Create(String.Format("{0}.rdy", filenamePrefix)).Dispose();
                }
                catch (Exception ex)
                {
                    if (EventListener != null)
                    {
                        EventListener.ProcessError(new EventErrorMessage()
                        {
                            Text = "Upload error: ",
                            Exception = ex
                        });
                    }
                }
            }
        }


        /// <summary>
        /// Each record must have LogInfo set and at least three counts; otherwise an exception
        /// reaches GenerateCSV's catch, leaving a partial .csv and no .rdy.
        /// </summary>
        private string LogLine(LogInfoUpload logInfo)
        {
            StringBuilder message = new StringBuilder();
            LogInfo info = logInfo.LogInfo;

            message.AppendFormat("{0},{1},{2}", logInfo.Identifier, info.TestNumber, 5);

            var localTime = TimestampHelper.Convert(logInfo.TimeStamp);
            message.AppendFormat(",{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}", localTime.Year, localTime.Month, localTime.Day, localTime.Hour, localTime.Minute, localTime.Second);

            // Count[0..2] are the 4, 6 and 14 counts; the combined code is written as 4/6/14.
            int iso4 = ISOHelper.ISO(info.Count[0]);
            int iso6 = ISOHelper.ISO(info.Count[1]);
            int iso14 = ISOHelper.ISO(info.Count[2]);
            // ISO values appear twice, combined then separately: 18, 16 and 13 give the reference,
            // then 18/16/13,18,16,13.
            message.AppendFormat(",{0},{1}/{2}/{3},{1},{2},{3}", logInfo.Reference, iso4, iso6, iso14);

            message.Append(",");

            foreach (int count in info.Count)
            {
                // Counts print as unsigned, so -1 is written as 4294967295.
                message.AppendFormat(",{0}", (UInt32)count);
            }

            // Missing readings are written as a quoted empty string; present ones use two decimals
            // with a period under any culture, e.g. 45.67.
            if (info.RHValue == null)
                message.Append(",\"\"");
            else
                message.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.00}", info.RHValue.Value);

            if (info.TemperatureValue == null)
                message.Append(",\"\"");
            else
                message.AppendFormat(CultureInfo.InvariantCulture, ",{0:0.00}", info.TemperatureValue.Value);

            return message.ToString();
        }
    }
}
