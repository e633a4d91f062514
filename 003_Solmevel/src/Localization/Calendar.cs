/*
 * Adapts DateTime values to two calendar systems behind ILocalCalendar, passing dates between them
 * as CalendarDayIdentity day, month and year triples. ConvertFrom takes a DateTime apart into that
 * triple, and ConvertTo rebuilds a midnight DateTime from it. GregorianCalendar copies the
 * DateTime fields directly, while GhamariCalender routes both directions through
 * System.Globalization.HijriCalendar. Both classes key their month and weekday names on the same
 * EnglishMonth and EnglishDayOfWeek values.
 */
using System;

namespace Solmevel.Localization
{
    /// <summary>
    /// The setters are private, so the values are fixed at construction. They are not validated,
    /// and an impossible date such as month 13 only fails once ConvertTo or Format builds a
    /// DateTime.
    /// </summary>
    public class CalendarDayIdentity
    {
        public CalendarDayIdentity(byte day, byte month, short year)
        {
            this.Day = day;
            this.Month = month;
            this.Year = year;
        }
        public byte Day
        {
            get;
            private set;
        }
        public byte Month
        {
            get;
            private set;
        }
        public short Year
        {
            get;
            private set;
        }
    }
    public class GregorianCalendar : ILocalCalendar
    {
        public byte NumberOfMonths
        {
            get
            {
                return 12;
            }
        }
        /// <summary>
        /// A byte that matches no EnglishMonth case gives an empty string rather than an exception,
        /// so callers must treat empty as unknown.
        /// </summary>
        public string GetMonthName(byte month)
        {
            switch (month)
            {
                case (byte)EnglishMonth.January:
                    return "Jan";
                case (byte)EnglishMonth.February:
                    return "Feb";
                case (byte)EnglishMonth.March:
                    return "Mar";
                case (byte)EnglishMonth.April:
                    return "Apr";
                case (byte)EnglishMonth.May:
                    return "May";
                case (byte)EnglishMonth.June:
                    return "June";
                case (byte)EnglishMonth.July:
                    return "July";
                case (byte)EnglishMonth.August:
                    return "Agu";
                case (byte)EnglishMonth.Septamber:
                    return "Sept";
                case (byte)EnglishMonth.October:
                    return "Oct";
                case (byte)EnglishMonth.Novamber:
                    return "Nov";
                case (byte)EnglishMonth.December:
                    return "Dec";
                default:
                    return "";
            }
        }

        public string GetDayOfWeekName(byte dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case (byte)EnglishDayOfWeek.Sunday:
                    return "Sunday";
                case (byte)EnglishDayOfWeek.Monday:
                    return "Monday";
                case (byte)EnglishDayOfWeek.Tuesday:
                    return "Tuesday";
                case (byte)EnglishDayOfWeek.Wednesday:
                    return "Wednesday";
                case (byte)EnglishDayOfWeek.Tursday:
                    return "Tursday";
                case (byte)EnglishDayOfWeek.Friday:
                    return "Friday";
                case (byte)EnglishDayOfWeek.Saturday:
                    return "Saturday";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The casts lose nothing: Day is 1 to 31, Month is 1 to 12, and Year is 1 to 9999, which
        /// fits a short. The time of day is dropped.
        /// </summary>
        public CalendarDayIdentity ConvertFrom(DateTime date)
        {
            return new CalendarDayIdentity((byte)date.Day, (byte)date.Month, (short)date.Year);
        }

        /// <summary>
        /// The DateTime constructor throws ArgumentOutOfRangeException for a day that does not
        /// exist, e.g. day 30 of month 2.
        /// </summary>
        public DateTime ConvertTo(CalendarDayIdentity identity)
        {
            return new DateTime(identity.Year, identity.Month, identity.Day);
        }
        /// <summary>
        /// formatString is a .NET date format applied under the current culture, e.g. "yyyy/MM/dd"
        /// on day 5, month 3, year 2020 gives 2020/03/05 when the culture's date separator is a
        /// slash.
        /// </summary>
        public string Format(CalendarDayIdentity identity, string formatString)
        {
            return new DateTime(identity.Year, identity.Month, identity.Day).ToString(formatString);
        }

        public bool HasLocalFormatting
        {
            get
            {
                return true;
            }
        }
    }
    public class GhamariCalender : ILocalCalendar
    {
        public byte NumberOfMonths
        {
            get
            {
                return 12;
            }
        }
        /// <summary>
        /// The EnglishMonth constants act only as month numbers here: the January case returns the
        /// first lunar name, February the second, and so on. Unmatched bytes give an empty string.
        /// </summary>
        public string GetMonthName(byte month)
        {
            switch (month)
            {
                case (byte)EnglishMonth.January:
                    return "محرم";
                case (byte)EnglishMonth.February:
                    return "صفر";
                case (byte)EnglishMonth.March:
                    return "ربیع الاول";
                case (byte)EnglishMonth.April:
                    return "ربیع الثانی";
                case (byte)EnglishMonth.May:
                    return "جمادی الاول";
                case (byte)EnglishMonth.June:
                    return "جمادی الثانی";
                case (byte)EnglishMonth.July:
                    return "رجب";
                case (byte)EnglishMonth.August:
                    return "شعبان";
                case (byte)EnglishMonth.Septamber:
                    return "رمضان";
                case (byte)EnglishMonth.October:
                    return "شوال";
                case (byte)EnglishMonth.Novamber:
                    return "ذیقعده";
                case (byte)EnglishMonth.December:
                    return "ذیحجه";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Uses the same EnglishDayOfWeek keys as the Gregorian class, so a weekday number names
        /// the same day in both.
        /// </summary>
        public string GetDayOfWeekName(byte dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case (byte)EnglishDayOfWeek.Sunday:
                    return "الأحد";
                case (byte)EnglishDayOfWeek.Monday:
                    return "الاثنين";
                case (byte)EnglishDayOfWeek.Tuesday:
                    return "الثلاثاء";
                case (byte)EnglishDayOfWeek.Wednesday:
                    return "الأربعاء";
                case (byte)EnglishDayOfWeek.Tursday:
                    return "الخميس";
                case (byte)EnglishDayOfWeek.Friday:
                    return "الجمعة";
                case (byte)EnglishDayOfWeek.Saturday:
                    return "السبت";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Converts the date to the lunar Hijri day, month and year.
        /// </summary>
        public CalendarDayIdentity ConvertFrom(DateTime date)
        {
            // A fresh HijriCalendar uses its default HijriAdjustment. A date before its
            // MinSupportedDateTime makes these calls throw ArgumentOutOfRangeException.
            System.Globalization.HijriCalendar hijri = new System.Globalization.HijriCalendar();
            return new CalendarDayIdentity((byte)hijri.GetDayOfMonth(date), (byte)hijri.GetMonth(date), (short)hijri.GetYear(date));
        }

        public DateTime ConvertTo(CalendarDayIdentity identity)
        {
            // Inverse of ConvertFrom with the same default adjustment. ToDateTime throws
            // ArgumentOutOfRangeException for values the lunar calendar rejects, e.g. month 13.
            return new System.Globalization.HijriCalendar().ToDateTime(identity.Year, identity.Month, identity.Day, 0, 0, 0, 0);
        }
        public string Format(CalendarDayIdentity identity, string formatString)
        {
            return new DateTime(identity.Year, identity.Month, identity.Day).ToString(formatString);
        }

        public bool HasLocalFormatting
        {
            get
            {
                return true;
            }
        }
    }
}
