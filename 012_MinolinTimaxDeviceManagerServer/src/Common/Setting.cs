/*
 * Keeps the program's saved settings in one static instance, which is created and loaded the first
 * time the class is touched, and turns the schedule settings into a wait before the next run. Each
 * property reads and writes through the base's GetValue/SetValue store, and attributes give it a
 * default or keep it out of the saved file. HasDatabase is not saved but is held equal to
 * TimeHasDatabase OR CenterHasDatabase. GetNextSchedule combines PeriodType, TimesOfTheDay and the
 * day, week or month choices into the next run time.
 */
using Solmevel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Minolin.Timax.DeviceManager.Server.UI.Model;

namespace Minolin.Timax.DeviceManager.Server.Common
{
    /// <summary>
    /// Settings persisted through the Solmevel file-settings base; the single shared instance is
    /// Instance.
    /// </summary>
    [IniFile("Settings"), Serialization(SerializationType.Binary)]
    public class Setting : FileSettings
    {
        public static Setting Instance { get; private set; }

        /// <summary>
        /// Runs once, before any use of Instance. HasDatabase is marked IgnoreSaving, so loading
        /// cannot restore it, and it is recomputed from the two loaded flags right after LoadData.
        /// </summary>
        static Setting()
        {
            Instance = new Setting();
            Instance.LoadData();
            Instance.HasDatabase = Instance.TimeHasDatabase || Instance.CenterHasDatabase;
        }
        [Default]
        public ObservableCollection<DeviceData> Devices
        {
            get { return GetValue<ObservableCollection<DeviceData>>(); }
            set { SetValue(value); }
        }

        public bool TimeHasDatabase
        {
            get { return GetValue<bool>(); }
            set
            {
                SetValue(value);
                // This setter and the one on CenterHasDatabase both recompute HasDatabase, so it
                // stays true while either database flag is set.
                HasDatabase = value || CenterHasDatabase;
            }
        }
        [Default("Data Source=localhost;Initial Catalog=MinolinTime;Integrated Security=True")]
        public string TimeConnectionString
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public bool CenterHasDatabase
        {
            get { return GetValue<bool>(); }
            set
            {
                SetValue(value);
                HasDatabase = value || TimeHasDatabase;
            }
        }
        [Default("Data Source=localhost;Initial Catalog=dbDataCenter;Integrated Security=True")]
        public string CenterConnectionString
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public string Password
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool HasSchedule
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Run times within a day, used by all three schedule modes. A later day always uses the
        /// smallest entry, so an empty list makes that Min call throw.
        /// </summary>
        [Default]
        public ObservableCollection<TimeSpan> TimesOfTheDay
        {
            get { return GetValue<ObservableCollection<TimeSpan>>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Chooses the mode in GetNextSchedule: 0 repeats every DayPeriod days, 1 on enabled
        /// weekdays, and any other value on enabled days of the month.
        /// </summary>
        public byte PeriodType
        {
            get { return GetValue<byte>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// In mode 0 this is the number of days to move ahead once no time is left today. Its Value
        /// is read there, so null throws in that case.
        /// </summary>
        [Default((byte)1)]
        public byte? DayPeriod
        {
            get { return GetValue<byte?>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// In the monthly mode an entry whose Value is true enables day Index + 1 of the month in
        /// the Shamsi calendar.
        /// </summary>
        [Default((byte)30, true)]
        public BitManager MonthPeriod
        {
            get { return GetValue<BitManager>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// In the weekly mode an entry whose Value is true enables the weekday whose ToByte value
        /// equals its Index.
        /// </summary>
        [Default((byte)7, true)]
        public BitManager WeekPeriod
        {
            get { return GetValue<BitManager>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// This and the next three properties are marked IgnoreSaving and are left out of the saved
        /// file.
        /// </summary>
        [IgnoreSaving]
        public TimeSpan? SelectedTime
        {
            get { return GetValue<TimeSpan?>(); }
            set { SetValue(value); }
        }
        [IgnoreSaving]
        public byte? MM
        {
            get { return GetValue<byte?>(); }
            set { SetValue(value); }
        }
        [IgnoreSaving]
        public byte? HH
        {
            get { return GetValue<byte?>(); }
            set { SetValue(value); }
        }
        [IgnoreSaving]
        public bool HasDatabase
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        [Default((ushort)1001)]
        public ushort ServerPort
        {
            get { return GetValue<ushort>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Returns the milliseconds from now until the next run. A time today counts only if it is
        /// more than five minutes ahead, and the first such entry in list order is taken, which is
        /// not always the earliest.
        /// </summary>
        public static long GetNextSchedule()
        {
            DateTime now = DateTime.Now;
            DateTime next = now.Date;
            TimeSpan nowTime = now.TimeOfDay;
            TimeSpan least = new TimeSpan(0, 5, 0);
            switch (Instance.PeriodType)
            {
                // Example with times 08:00 and 17:00: at 16:50, 17:00 is ten minutes ahead, so the
                // run is today at 17:00. At 16:57 it is three minutes ahead, so with DayPeriod 1
                // the run is tomorrow at 08:00.
                case 0:
                    if (Instance.TimesOfTheDay.Any(n => n - nowTime > least))
                    {
                        TimeSpan time = Instance.TimesOfTheDay.First(n => n - nowTime > least);

                        next += time;
                    }
                    else
                    {
                        next = next.AddDays(Instance.DayPeriod.Value) + Instance.TimesOfTheDay.Min();
                    }
                    break;
                // Today is used only if its weekday is enabled and a time is still more than five
                // minutes ahead.
                case 1:
                    if (Instance.WeekPeriod.Any(n => n.Value && n.Index == next.DayOfWeek.ToByte()) && Instance.TimesOfTheDay.Any(n => n - nowTime > least))
                    {
                        TimeSpan time = Instance.TimesOfTheDay.First(n => n - nowTime > least);
                        next += time;
                    }
                    else
                    {
                        // Otherwise take the first enabled weekday later in the week, in
                        // WeekPeriod order, and add the difference in days.
                        if (Instance.WeekPeriod.Any(n => n.Value && n.Index > next.DayOfWeek.ToByte()))
                        {
                            var target = Instance.WeekPeriod.First(n => n.Value && n.Index > next.DayOfWeek.ToByte());
                            next = next.AddDays(target.Index - next.DayOfWeek.ToByte()) + Instance.TimesOfTheDay.Min();
                        }
                        else
                        {
                            // This wraps into next week: today's index 5 and first enabled index 1
                            // give 1 - 5 + 7 = 3 days ahead. If no weekday is enabled, First
                            // throws.
                            var target = Instance.WeekPeriod.First(n => n.Value);
                            next = next.AddDays(target.Index - next.DayOfWeek.ToByte() + 7) + Instance.TimesOfTheDay.Min();
                        }
                    }
                    break;
                // Monthly mode works on today's Shamsi date. Today can be used only if day Index +
                // 1 matches today's day of the month.
                default:
                    Solmevel.Localization.ShamsiDate sh = Solmevel.Localization.ShamsiDate.FromGregorian(next);
                    if (Instance.MonthPeriod.Any(n => n.Value && n.Index + 1 == sh.Day) && Instance.TimesOfTheDay.Any(n => n - nowTime > least))
                    {
                        TimeSpan time = Instance.TimesOfTheDay.First(n => n - nowTime > least);

                        next += time;
                    }
                    else
                    {
                        byte today = sh.Day;
                        sh.Day = 1;
                        byte month = sh.Month;
                        ushort year = sh.Year;
                        if (Instance.MonthPeriod.Any(n => n.Value && n.Index + 1 > today))
                        {
                            var target = Instance.MonthPeriod.First(n => n.Value && n.Index + 1 > today);
                            // Moves forward month by month, wrapping to month 1 of the next year
                            // after 12, until a month has enough days. Example: on day 10 of month
                            // 7 with only day 31 enabled, months 7 to 12 are shorter than 31 days,
                            // so the run lands on day 31 of month 1 of the next year.
                            while (target.Index + 1 > Solmevel.Localization.ShamsiDate.DaysInMonth(month, year))
                            {
                                month++;
                                if (month > 12)
                                {
                                    month = 1;
                                    year++;
                                }
                            }
                            sh.Year = year;
                            sh.Month = month;
                            sh.Day = (byte)(target.Index + 1);
                        }
                        else
                        {
                            // No enabled day remains this month, so the search starts at next
                            // month with the first enabled day in MonthPeriod order. Months that
                            // are too short are skipped the same way.
                            month++;
                            if (month > 12)
                            {
                                month = 1;
                                year++;
                            }
                            var target = Instance.MonthPeriod.First(n => n.Value);
                            while (target.Index + 1 > Solmevel.Localization.ShamsiDate.DaysInMonth(month, year))
                            {
                                month++;
                                if (month > 12)
                                {
                                    month = 1;
                                    year++;
                                }
                            }
                            sh.Year = year;
                            sh.Month = month;
                            sh.Day = (byte)(target.Index + 1);
                        }
                        next = sh.ToDateTime() + Instance.TimesOfTheDay.Min();
                    }
                    break;
            }
            now.Log(LoggingLevel.Verbose, $"Next Event: {next} Interval:{next - now}");
            // When the run is today, it is more than five minutes ahead, so the result is
            // positive.
            return (long)(next - now).TotalMilliseconds;
        }
    }
}
