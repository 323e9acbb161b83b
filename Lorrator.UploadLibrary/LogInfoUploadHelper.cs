/*
 * Builds database-side log records from two sources: a raw buffer of 16-bit words read field by
 * field, and the mobile-side entities, copied member by member. The buffer path walks one shared
 * offset through ConvertValue32 and ConvertString, each advancing it past what it read, so fields
 * must be read in layout order. Both paths map missing humidity and temperature sentinels to null
 * and scale readings by 100.
 */
using Lorrator.Library.DataEntities.Messages.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lorrator.UploadLibrary
{
    public class LogInfoUploadHelper
    {
        /// <summary>
        /// On success startOffset ends just past the last field read. A full record spans 42 words:
        /// two 2-word values, an 8-word reference, then fifteen more 2-word values. The fit check
        /// uses structureSize, not 42.
        /// </summary>
        public static LogInfoUpload Convert(UInt16[] buffer,
            ref Int32 startOffset, int structureSize)
        {
            LogInfoUpload logInfoUpload = null;
            // A record is read only if the whole structure fits within the buffer; otherwise null
            // is returned and the offset is left unchanged.
            if (startOffset + structureSize <= buffer.Length)
            {
                logInfoUpload = new LogInfoUpload();

                logInfoUpload.TimeStamp = ConvertValue32(buffer, ref startOffset);

                int testNumber = (Int32)ConvertValue32(buffer, ref startOffset);


                // A zero timestamp or test number yields a record whose LogInfo stays null, with
                // the offset advanced only 4 words, past those two values.
                if (logInfoUpload.TimeStamp != 0 && testNumber != 0)
                {
                    LogInfo logInfo = new LogInfo();
                    logInfoUpload.LogInfo = logInfo;

                    logInfo.TestNumber = testNumber;

                    // The reference always takes 8 words, up to 16 characters, whatever its actual
                    // length.
                    logInfoUpload.Reference = ConvertString(buffer, ref startOffset, 8);
                    logInfo.State = (Int32)ConvertValue32(buffer, ref startOffset);

                    logInfo.Count = new Int32[8];
                    for (int i = 0; i < logInfo.Count.Length; i++)
                    {
                        logInfo.Count[i] = (Int32)ConvertValue32(buffer, ref startOffset);
                    }

                    // Low 16 bits of 0x8000 mark no reading; otherwise the value is in hundredths,
                    // e.g. 4567 gives 45.67.
                    UInt32 rhValue = ConvertValue32(buffer, ref startOffset);
                    if ((Int16)rhValue == Int16.MinValue)
                        logInfo.RHValue = null;
                    else
                        logInfo.RHValue = rhValue / 100.0;

                    // Cast to Int32 before dividing so negative readings keep their sign:
                    // 0xFFFFFF38 is -200, giving -2.00.
                    UInt32 temperatureValue = ConvertValue32(buffer, ref startOffset);
                    if ((Int16)temperatureValue == Int16.MinValue)
                        logInfo.TemperatureValue = null;
                    else
                        logInfo.TemperatureValue = (Int32)temperatureValue / 100.0;

                    logInfo.TestMode = ConvertValue32(buffer, ref startOffset);
                    logInfo.TestTime = (Int32)ConvertValue32(buffer, ref startOffset);
                    logInfo.Flow = (Int32)ConvertValue32(buffer, ref startOffset);
                    logInfo.LEDLevel = (Int32)ConvertValue32(buffer, ref startOffset);
                }
            }

            return logInfoUpload;
        }




        /// <summary>
        /// Swaps the two bytes within each word, with the first word as the low half: words 0x3412
        /// then 0x7856 give 0x56781234. Advances the offset by 2.
        /// </summary>
        private static UInt32 ConvertValue32(UInt16[] buffer, ref Int32 startOffset)
        {
            UInt16 word = buffer[startOffset];

            int value = ((word >> 8) & 0xFF) | ((word & 0xFF) << 8);

            word = buffer[startOffset + 1];
            value = value | (((word & 0xFF00) << 8)) | (((word & 0xFF) << 24));

            startOffset += 2;

            return (UInt32)value;
        }

        /// <summary>
        /// Reads up to maxLength words as two characters each, high byte first, stopping at the
        /// first zero byte; e.g. 0x4142 gives "AB".
        /// </summary>
        private static String ConvertString(UInt16[] buffer, ref Int32 startOffset, Int32 maxLength)
        {
            StringBuilder sb = new StringBuilder();
            Int32 firstIndex = startOffset;

            // Moving past the whole field up front keeps the offset correct even when a zero byte
            // ends the text early.
            startOffset += maxLength;

            while (maxLength-- > 0)
            {
                UInt16 word = buffer[firstIndex++];
                Char c = (char)(word >> 8);
                if (c == 0) break;

                sb.Append(c);

                c = (char)(word & 0xFF);
                if (c == 0) break;

                sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// A null LogInfoList stays null in the result rather than becoming an empty list.
        /// </summary>
        public static UploadInfo Convert(FromMobile.UploadInfo src)
        {
            UploadInfo uploadInfo = new UploadInfo()
            {
                Start = src.Start,
                Total = src.Total
            };


            if (src.LogInfoList != null)
            {
                uploadInfo.LogInfoList = new List<LogInfoUpload>();

                foreach (var logInfoUpload in src.LogInfoList)
                {
                    uploadInfo.LogInfoList.Add(Convert(logInfoUpload));
                }
            }



            return uploadInfo;
        }


        public static LogInfoUpload Convert(Library.DataEntities.Mobile.LogInfoUpload src)
        {
            return new LogInfoUpload()
            {
                Reference = src.Reference,

                Identifier = src.Identifier,
                TimeStamp = src.TimeStamp,

                LogInfo = Convert(src.LogInfo)
            };
        }


        /// <summary>
        /// Here Int32.MinValue, not the buffer path's low-16-bit check, marks a missing humidity or
        /// temperature; other values are divided by 100.
        /// </summary>
        public static LogInfo Convert(Library.DataEntities.Mobile.LogInfoFromMobile src)
        {
            return new LogInfo()
            {
                Count = src.Count,
                Flow = src.Flow,
                LEDLevel = src.LEDLevel,
                RHValue = (src.RH != Int32.MinValue) ? src.RH / 100.0 : null,
                State = src.State,
                TemperatureValue = (src.Temperature != Int32.MinValue) ? src.Temperature / 100.0 : null,
                TestMode = (uint)src.TestMode,
                TestNumber = src.TestNumber,
                TestTime = src.TestTime
            };
        }
    }
}
