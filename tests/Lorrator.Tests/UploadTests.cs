/*
 * Checks the upload path. Raw register words or the mobile form become LogInfoUpload records,
 * which are written out as a CSV with count and ready files. Put and Record build a 42-word
 * register record in the device's layout. LogInfoUploadHelper.Convert reads that record at an
 * offset it advances. The CSV tests write into a fresh temp folder and check the error path
 * through an IEventListener, and the last test pins the ISO scale numbers computed from counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.Helpers;
using Lorrator.LPACommandLibrary;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.UploadLibrary;
using Xunit;
using FromMobile = Lorrator.UploadLibrary.FromMobile;
using Mobile = Lorrator.Library.DataEntities.Mobile;

namespace Lorrator.Tests
{
    public class UploadTests
    {
        // Words as the device sends a 32-bit value: low half first, each word's bytes swapped.
        private static void Put(List<ushort> words, uint value)
        {
            foreach (ushort half in new[] { (ushort)value, (ushort)(value >> 16) })
            {
                // The ushort is promoted to int, and the cast back drops everything above 16 bits,
                // which leaves the two bytes swapped.
                words.Add((ushort)((half >> 8) | (half << 8)));
            }
        }

        /// <summary>
        /// Layout, 42 words in all: timestamp 2, test number 2, reference 2, six zero words, state
        /// 2, eight counts 16, RH 2, temperature 2, then test mode, test time, flow and LED level
        /// at 2 each.
        /// </summary>
        private static List<ushort> Record(uint timestamp, int testNumber, uint rh, uint temperature)
        {
            var words = new List<ushort>();
            Put(words, timestamp);
            Put(words, (uint)testNumber);
            foreach (string pair in new[] { "RE", "F1" })
            {
                // Reference characters are packed high byte first with no swap, unlike the
                // numbers, so "RE" and "F1" read back as "REF1".
                words.Add((ushort)((pair[0] << 8) | pair[1]));
            }
            words.AddRange(new ushort[6]);
            Put(words, 3);
            foreach (uint count in new uint[] { 100, 50, 10, 5, 4, 3, 2, 1 })
            {
                Put(words, count);
            }
            Put(words, rh);
            Put(words, temperature);
            Put(words, 2);
            Put(words, 60);
            Put(words, 25);
            Put(words, 7);
            return words;
        }

        [Fact]
        public void CommandsCarryTheMachineSerialNumber()
        {
            HardwareIdentifier[] commands =
            {
                new TestDuration { MachineSerialNumber = 9, DurationInSeconds = 60 },
                new TestFormat { MachineSerialNumber = 9, Format = TestFormat.FormatType.NAS1638 },
                new TestInterval { MachineSerialNumber = 9, Interval = 300 }
            };
            Assert.All(commands, c => Assert.Equal(9, c.MachineSerialNumber));
            // An unset format reads as zero.
            Assert.Equal(0, (int)new TestFormat().Format);
        }

        [Fact]
        public void ConvertReadsOneRegisterRecord()
        {
            // RH goes in as 4523 and temperature as the two's complement of -550. Both come back
            // divided by 100, with the temperature treated as signed.
            List<ushort> words = Record(1765706400, 12, 4523, unchecked((uint)-550));
            int offset = 0;

            LogInfoUpload upload = LogInfoUploadHelper.Convert(words.ToArray(), ref offset, 42);

            // Convert moves offset past the 42 words it consumed.
            Assert.Equal(42, offset);
            Assert.Equal(1765706400u, upload.TimeStamp);
            Assert.Equal("REF1", upload.Reference);
            LogInfo info = upload.LogInfo;
            Assert.Equal(new[] { 12, 3, 2, 60, 25, 7 }, new[] { info.TestNumber, info.State, (int)info.TestMode, info.TestTime, info.Flow, info.LEDLevel });
            Assert.Equal(new[] { 100, 50, 10, 5, 4, 3, 2, 1 }, info.Count);
            Assert.Equal(45.23, info.RHValue);
            Assert.Equal(-5.5, info.TemperatureValue);
        }

        [Fact]
        public void ConvertSkipsAnEmptySlotAndStopsAtTheBufferEnd()
        {
            List<ushort> words = Record(0, 12, 0, 0);
            // With 41 words a full record no longer fits, so Convert returns null and leaves
            // offset where it was.
            words.RemoveAt(41);
            int offset = 0;
            Assert.Null(LogInfoUploadHelper.Convert(words.ToArray(), ref offset, 42));
            Assert.Equal(0, offset);

            // Back at 42 words, this zeroed record reads as an empty slot. Convert returns a
            // record with no LogInfo, and offset moves on by only 4 words.
            words.Add(0);
            LogInfoUpload empty = LogInfoUploadHelper.Convert(words.ToArray(), ref offset, 42);
            Assert.Null(empty.LogInfo);
            Assert.Equal(4, offset);
        }

        [Fact]
        public void ConvertMapsTheMobileForm()
        {
            var src = new FromMobile.UploadInfo
            {
                Start = 5,
                Total = 9,
                LogInfoList = new List<Mobile.LogInfoUpload>
                {
                    new Mobile.LogInfoUpload
                    {
                        Identifier = "M1", Reference = "R", TimeStamp = 7,
                        LogInfo = new Mobile.LogInfoFromMobile { TestNumber = 4, RH = int.MinValue, Temperature = 2150, TestMode = 3, Count = new[] { 1, 2 } }
                    }
                }
            };

            UploadInfo stored = LogInfoUploadHelper.Convert(src);

            Assert.Equal((5, 9), (stored.Start, stored.Total));
            LogInfoUpload upload = Assert.Single(stored.LogInfoList);
            Assert.Equal(("M1", "R", 7u), (upload.Identifier, upload.Reference, upload.TimeStamp));
            Assert.Null(upload.LogInfo.RHValue);
            Assert.Equal(21.5, upload.LogInfo.TemperatureValue);
            Assert.Equal((4, 3u), (upload.LogInfo.TestNumber, upload.LogInfo.TestMode));
            // With no list on the mobile side, the stored list stays null rather than empty.
            Assert.Null(LogInfoUploadHelper.Convert(new FromMobile.UploadInfo()).LogInfoList);
        }

        [Fact]
        public void GenerateCSVWritesCsvCntAndRdy()
        {
            // The folder ends with a separator because the file paths below are built by plain
            // concatenation.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            List<ushort> words = Record(1765706400, 12, 4523, 0xFFFF8000);
            words.Add(0);
            int offset = 0;
            LogInfoUpload upload = LogInfoUploadHelper.Convert(words.ToArray(), ref offset, 42);
            upload.Identifier = "M1";
            Guid id = Guid.NewGuid();
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German formatting uses a decimal comma, so the "45.23" expected in the row checks
            // that numbers are written independent of the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");

            new UploadResults(folder).GenerateCSV(id, new List<LogInfoUpload> { upload }, "lpa_");
            CultureInfo.CurrentCulture = culture;

            string[] csv = File.ReadAllLines(folder + "lpa_" + id + ".csv");
            Assert.Equal(2, csv.Length);
            Assert.StartsWith("\"Machine\",\"TestNumber\",", csv[0]);
            // The expected time is the record's timestamp read as Unix seconds in UTC and shown in
            // local time.
            DateTime local = new DateTime(2025, 12, 14, 10, 0, 0, DateTimeKind.Utc).ToLocalTime();
            // 7/6/4 and the three fields after it are ISO scale numbers of the first three counts
            // (100, 50 and 10). For example, 100 lies between 65 and 130, which the last test maps
            // to 7.
            Assert.Equal(string.Format("M1,12,5,{0:yyyy-MM-dd HH:mm:ss},REF1,7/6/4,7,6,4,,100,50,10,5,4,3,2,1,45.23,\"\"", local), csv[1]);
            // The .cnt file holds the number of records written, and a .rdy file must exist beside
            // the CSV.
            Assert.Equal("1", File.ReadAllText(folder + "lpa_" + id + ".cnt").Trim());
            Assert.True(File.Exists(folder + "lpa_" + id + ".rdy"));
            Directory.Delete(folder, true);
        }

        private class ErrorRecorder : IEventListener
        {
            /// <summary>
            /// Only the most recent error is kept.
            /// </summary>
            public EventErrorMessage Error;

            public void ProcessDebug(EventDebugMessage message) { }

            public void ProcessInfo(EventInfoMessage message) { }

            public void ProcessError(EventErrorMessage message) => Error = message;
        }

        [Fact]
        public void GenerateCSVReportsAFolderThatCannotBeWritten()
        {
            var recorder = new ErrorRecorder();
            var upload = new LogInfoUpload { LogInfo = new LogInfo { Count = new int[8] } };

            // The first call has no listener and must still return without throwing; the second
            // must hand the IOException to the recorder.
            new UploadResults("/nonexistent-folder/").GenerateCSV(Guid.NewGuid(), new List<LogInfoUpload> { upload }) ;
            new UploadResults("/nonexistent-folder/") { EventListener = recorder }.GenerateCSV(Guid.NewGuid(), new List<LogInfoUpload> { upload });

            Assert.IsAssignableFrom<IOException>(recorder.Error.Exception);
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 0)]
        [InlineData(2, 1)]
        [InlineData(64, 6)]
        [InlineData(65, 7)]
        [InlineData(130, 7)]
        [InlineData(131, 8)]
        [InlineData(64000, 16)]
        [InlineData(64001, 17)]
        [InlineData(500001, 20)]
        [InlineData(130000000, 27)]
        [InlineData(130000001, 28)]
        public void ISOGivesTheScaleNumber(int count, int code)
        {
            // Each code's upper bound is inclusive: 64 gives 6 and 65 gives 7, 130 gives 7 and 131
            // gives 8, while 0 and 1 both give 0.
            Assert.Equal(code, ISOHelper.ISO(count));
        }
    }
}
