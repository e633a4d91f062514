/*
 * Tests 012's TTraffic line parser, the ToByte extensions, and Setting.GetNextSchedule for daily,
 * weekly and monthly periods. Line builds a quoted, comma-separated traffic line, and each test
 * changes one field with Replace. The schedule tests set values on the shared Setting.Instance.
 * AssertNear accepts the returned milliseconds within one minute either side of the expected wait,
 * which absorbs the time between reading the clock here and inside GetNextSchedule.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Minolin.Timax.DeviceManager.Server;
using Minolin.Timax.DeviceManager.Server.Common;
using Solmevel;
using Xunit;

namespace Minolin.Tests
{
    /// <summary>
    /// 012 (Minolin.Timax.DeviceManager.Server): only the traffic-line parser, the download
    /// schedule and the extension helpers load without WPF.
    /// </summary>
    public class TimaxTests
    {
        public TimaxTests()
        {
            // Extensions' type initializer sets the folder ACL (Windows) only when it creates the
            // log folder; with the folder there it just opens the logger.
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Trace Program Log\");
        }

        static string Line(string unic, string tag)
        {
            return (unic == null ? "" : "\"UNIC=" + unic + "\",") + "\"1024\",\"08:05:09\",\"2024/03/07\",\"E2\",\"28\",\"192.168.1.20\"" + (tag == null ? "" : ",\"" + tag + "\"");
        }

        static void AssertNear(TimeSpan expected, long milliseconds)
        {
            Assert.InRange(milliseconds, (long)expected.TotalMilliseconds - 60000, (long)expected.TotalMilliseconds + 60000);
        }

        [Fact]
        public void ReadsATrafficLine()
        {
            // Time and date sit in separate fields, time first, and the date is year/month/day.
            var traffic = new TTraffic(Line("15", "unmarked"));
            Assert.Equal("15", traffic.TrafficID);
            Assert.Equal(1024, traffic.UserID);
            Assert.Equal(new DateTime(2024, 3, 7, 8, 5, 9), traffic.DateTime);
            Assert.Equal(AttendanceType.Enter, traffic.TType);
            Assert.Equal(VerificationMode.Fingerprint, traffic.VMode);
            Assert.Equal("192.168.1.20", traffic.DeviceIP);
            // "unmarked" is not "marked", so IsMark is false.
            Assert.False(traffic.IsMark);
        }

        [Fact]
        public void MarkAndUnicAreOptional()
        {
            Assert.True(new TTraffic(Line("7", "marked")).IsMark);
            // The tag is matched case-sensitively, so "MARKED" does not mark the line.
            Assert.False(new TTraffic(Line("7", "MARKED")).IsMark);
            // Without the leading UNIC field, user 1024 is still found one field earlier.
            var bare = new TTraffic(Line(null, null));
            Assert.Null(bare.TrafficID);
            Assert.False(bare.IsMark);
            Assert.Equal(1024, bare.UserID);
            // Removing the IP field moves the tag into its place, and it is still read as the
            // mark.
            var noIP = new TTraffic(Line("7", "marked").Replace(",\"192.168.1.20\"", ""));
            Assert.Equal(1024, noIP.UserID);
            Assert.True(noIP.IsMark);
        }

        [Fact]
        public void EachTypeCodeMapsBackToItsType()
        {
            // The AttendanceType values are the device codes (Enter = 0xE2), as the export writes them.
            foreach (AttendanceType type in Enum.GetValues(typeof(AttendanceType)))
            {
                Assert.Equal(type, new TTraffic(Line("1", null).Replace("\"E2\"", "\"" + ((int)type).ToString("X2") + "\"")).TType);
            }
            Assert.Equal(AttendanceType.Mission, new TTraffic(Line("1", null).Replace("\"E2\"", "\"C5\"")).TType);
            Assert.Equal(AttendanceType.Vacation, new TTraffic(Line("1", null).Replace("\"E2\"", "\"C1\"")).TType);
            Assert.Equal(AttendanceType.General, new TTraffic(Line("1", null).Replace("\"E2\"", "\"01\"")).TType);
        }

        [Theory]
        [InlineData("02", VerificationMode.Card)]
        [InlineData("0A", VerificationMode.Fingerprint)]
        [InlineData("20", VerificationMode.Password)]
        [InlineData("05", VerificationMode.Fingerprint)]
        public void MapsVerificationModeCodes(string code, VerificationMode expected)
        {
            // Only the verification field changes. 05 shows that more than one code maps to
            // Fingerprint, alongside 0A and the 28 used elsewhere.
            Assert.Equal(expected, new TTraffic(Line("1", null).Replace("\"28\"", "\"" + code + "\"")).VMode);
        }

        [Fact]
        public void WeekDaysCountFromSaturdayAndTypesGetTheTimeDatabaseIDs()
        {
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                // ToByte on a day gives (DayOfWeek + 1) mod 7: Sunday, 0, becomes 1 and Saturday,
                // 6, becomes 0.
                Assert.Equal(((int)day + 1) % 7, day.ToByte());
            }
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, new[] { AttendanceType.General, AttendanceType.Enter, AttendanceType.Exit,
                AttendanceType.Vacation, AttendanceType.Mission, AttendanceType.ServiceDelay }.Select(n => n.ToByte()));
        }

        [Fact]
        public void DailyScheduleTakesTheNextTimeOrWaitsDayPeriodDays()
        {
            // PeriodType 0 is the daily schedule. DayPeriod 2 is the gap in days used when no time
            // ahead qualifies.
            Setting.Instance.PeriodType = 0;
            Setting.Instance.DayPeriod = 2;
            TimeSpan now = DateTime.Now.TimeOfDay;
            // Trace: the only time is two hours ahead, so the wait is about two hours.
            Setting.Instance.TimesOfTheDay = new ObservableCollection<TimeSpan> { now + TimeSpan.FromHours(2) };
            AssertNear(TimeSpan.FromHours(2), Setting.GetNextSchedule());

            // A time less than five minutes ahead is skipped.
            Setting.Instance.TimesOfTheDay = new ObservableCollection<TimeSpan> { now + TimeSpan.FromMinutes(3) };
            // Trace: the only time is three minutes ahead, inside the five-minute margin, so the
            // run moves DayPeriod days on: 2 days plus 3 minutes.
            AssertNear(TimeSpan.FromDays(2) + TimeSpan.FromMinutes(3), Setting.GetNextSchedule());
        }

        [Fact]
        public void WeeklyScheduleWaitsForTheNextSelectedDay()
        {
            // PeriodType 1 is weekly. WeekPeriod's seven flags are indexed from Saturday, so
            // today's index uses the same (DayOfWeek + 1) mod 7.
            Setting.Instance.PeriodType = 1;
            DateTime now = DateTime.Now;
            int today = ((int)now.DayOfWeek + 1) % 7;
            Setting.Instance.TimesOfTheDay = new ObservableCollection<TimeSpan> { now.TimeOfDay + TimeSpan.FromHours(2) };
            Setting.Instance.WeekPeriod = new BitManager(7, false);
            foreach (var item in Setting.Instance.WeekPeriod)
            {
                // Only today is selected and the time is two hours ahead, so the wait is about two
                // hours.
                item.Value = item.Index == today;
            }
            AssertNear(TimeSpan.FromHours(2), Setting.GetNextSchedule());

            // Only yesterday selected: six days on, whether that is later this week or next week.
            foreach (var item in Setting.Instance.WeekPeriod)
            {
                // (today + 6) mod 7 is yesterday's index: with today at 0 (Saturday) it is 6
                // (Friday).
                item.Value = item.Index == (today + 6) % 7;
            }
            AssertNear(TimeSpan.FromDays(6) + TimeSpan.FromHours(2), Setting.GetNextSchedule());
        }

        [Fact]
        public void MonthlyScheduleTakesTheDayItsCheckboxShows()
        {
            // PeriodType 2 is monthly. MonthPeriod holds 30 flags for the days of the Persian
            // calendar month.
            Setting.Instance.PeriodType = 2;
            DateTime now = DateTime.Now;
            Setting.Instance.TimesOfTheDay = new ObservableCollection<TimeSpan> { now.TimeOfDay + TimeSpan.FromHours(2) };
            Setting.Instance.MonthPeriod = new BitManager(30, false);
            // The checkbox labelled 1 (Index 0): Shamsi day 1, today or of the next month.
            Setting.Instance.MonthPeriod.First().Value = true;
            var calendar = new System.Globalization.PersianCalendar();
            int day = calendar.GetDayOfMonth(now);
            // On day 1 the expected date is today. Otherwise AddDays(1 - day) steps back to this
            // month's day 1, eleven days back on day 12, and one Persian month is added.
            DateTime first = day == 1 ? now.Date : calendar.AddMonths(now.Date.AddDays(1 - day), 1);
            // On day 1 this works out to a two-hour wait, like the first daily case.
            AssertNear(first + now.TimeOfDay + TimeSpan.FromHours(2) - now, Setting.GetNextSchedule());
        }
    }
}
