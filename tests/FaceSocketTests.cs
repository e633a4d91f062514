/*
 * Tests helpers of Minolin.Face.Service and Minolin.Face.Socket: the in/out byte codes, the
 * packing of a date and a time into the integers of the row key, and Saturday-first day numbers.
 * It also covers the temp-file line that Utility.Write produces and Utility.Read reads back, the
 * device-state lookup built from a setting, and the text line AddTextLog writes for ExportType 3.
 * Private members are reached through reflection, and settings are changed on Settings.Default.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Minolin.Face.Service;
using Minolin.Face.Socket;
using Xunit;

namespace Minolin.Tests
{
    public class FaceSocketTests
    {
        [Fact]
        public void InOutModesAreStoredAsTheirCodes()
        {
            // These are the same codes DFaceTests expects, here keyed by InOutMode. Service gets
            // 0xCA, the code ServiceDelay gets there.
            Assert.Equal(0xE2, Utility.ConvertInOut(InOutMode.Enter));
            Assert.Equal(0xEB, Utility.ConvertInOut(InOutMode.Exit));
            Assert.Equal(0xCC, Utility.ConvertInOut(InOutMode.Mission));
            Assert.Equal(0xEC, Utility.ConvertInOut(InOutMode.Vacation));
            Assert.Equal(0xED, Utility.ConvertInOut(InOutMode.Normal));
            Assert.Equal(0xCA, Utility.ConvertInOut(InOutMode.Service));
        }

        [Fact]
        public void DateAndTimeArePackedAsTheRowKey()
        {
            // Exists and Insert write these as the Date and Time columns of tblInOutData.
            var when = new DateTime(2013, 4, 9, 14, 5, 9, 700);
            // Trace: 2013-04-09 gives 13, 04 and 09, so 130409, a two-digit year then month then
            // day. The time gives 14, 05 and 09, so 140509, and the 700 milliseconds are dropped.
            Assert.Equal(130409, PackedBy("ConvertDate", when));
            Assert.Equal(140509, PackedBy("ConvertTime", when));
        }

        [Fact]
        public void WeekIsNumberedFromSaturday()
        {
            // Saturday 0, Sunday 1 and Friday 6 follow (DayOfWeek + 1) mod 7. TimaxTests checks
            // the same rule for every day.
            Assert.Equal(0, Utility.ConvertDayOfWeek(DayOfWeek.Saturday));
            Assert.Equal(1, Utility.ConvertDayOfWeek(DayOfWeek.Sunday));
            Assert.Equal(6, Utility.ConvertDayOfWeek(DayOfWeek.Friday));
        }

        [Fact]
        public void TempFileRecordReadsBackAsWrittenWhateverTheCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under fa-IR, formatting a date with the current culture can give another calendar or
            // other separators. The exact expected text therefore shows that Write and Read do not
            // depend on the culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fa-IR");
            try
            {
                // A 13-digit UserID checks that the number is written and read back in full.
                var log = new AttendanceLog { InOutMode = InOutMode.Exit, UserID = 1234567890123, VerifyMode = VerifyMode.Face, DateTime = new DateTime(2013, 4, 9, 14, 5, 9), DeviceID = 7 };
                var stream = new MemoryStream();
                var writer = new StreamWriter(stream);
                Utility.Write(log, writer);
                writer.Flush();
                Assert.Equal("Exit,1234567890123,Face,2013/04/09 14:05:09,7" + Environment.NewLine, Encoding.UTF8.GetString(stream.ToArray()));

                var reader = new StreamReader(new MemoryStream(stream.ToArray()));
                // Besides the parsed log, Read hands back the date field's text exactly as it
                // stood in the line.
                Assert.True(Utility.Read(reader, out var read, out var text));
                Assert.Equal("2013/04/09 14:05:09", text);
                Assert.Equal(log.InOutMode, read.InOutMode);
                Assert.Equal(log.UserID, read.UserID);
                Assert.Equal(log.VerifyMode, read.VerifyMode);
                Assert.Equal(log.DateTime, read.DateTime);
                Assert.Equal(log.DeviceID, read.DeviceID);
                // With the stream used up, Read returns false and sets the log to null.
                Assert.False(Utility.Read(reader, out read, out text));
                Assert.Null(read);
            }
            finally
            {
                // Restores the thread's culture so later tests on this thread run under the
                // culture they started with.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TrafficTypeLookupMapsDeviceStatesToModes()
        {
            // Program reads the lookup once, in its static constructor, from this setting.
            Minolin.Face.Service.Properties.Settings.Default["TrafficTypeLookup"] = new StringCollection { "3,Exit", "0,enter", "3,Enter", "x,Exit", "5" };
            // State 3 has two entries, and the first one, Exit, is the one that holds. The
            // lowercase "enter" still maps state 0 to Enter. The entries "x,Exit" and "5" give
            // nothing, so state 5 falls back to Normal.
            Assert.Equal(InOutMode.Exit, Program.GetInOutMode(3));
            Assert.Equal(InOutMode.Enter, Program.GetInOutMode(0));
            Assert.Equal(InOutMode.Normal, Program.GetInOutMode(5));
        }

        [Fact]
        public void OnlineTextExportWritesFormatThreeFromTheStoredRow()
        {
            // ExportType 3 selects the text format whose line is checked below.
            Minolin.Face.Service.Properties.Settings.Default["ExportType"] = 3;
            var service = new FaceService();
            // The private prvDevices field is set through reflection to an empty list, so the
            // service holds no devices when AddTextLog runs.
            typeof(FaceService).GetField("prvDevices", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, new List<FaceItem>());
            var table = new DataTable();
            table.Columns.Add("CardID", typeof(long));
            table.Columns.Add("Date", typeof(int));
            table.Columns.Add("Time", typeof(int));
            table.Columns.Add("InOutType", typeof(byte));
            table.Columns.Add("DeviceName", typeof(string));
            // The packed integers lose their leading zero: Date 90409 is 09-04-09 and Time 50509
            // is 05:05:09. The seconds do not appear in the exported line.
            var row = table.Rows.Add(12345678901L, 90409, 50509, (byte)0xEB, "Gate");
            var file = AppDomain.CurrentDomain.BaseDirectory + "AttendanceLogs.txt";
            // Deleting the file first leaves only this call's output in it, whatever earlier runs
            // wrote.
            File.Delete(file);

            typeof(FaceService).GetMethod("AddTextLog", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { row });

            // "31", 2009-04-09 05:05, check code 2 for Exit, the last 10 digits of the card, "0001", "18".
            Assert.Equal("31" + "200904090505" + "0002" + "2345678901" + "0001" + "18" + Environment.NewLine, File.ReadAllText(file));
        }

        private static int PackedBy(string method, DateTime dateTime)
        {
            // Looks up a private static Utility method by name, invokes it with the one DateTime,
            // and unboxes the result as int.
            return (int)typeof(Utility).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { dateTime });
        }
    }
}
