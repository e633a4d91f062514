using System;

namespace Solmevel.Localization
{
    /// <summary>
    /// A calendar-neutral day, month and year triple. No range checks are done here.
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
        public string GetMonthName(byte month)
        {
            switch (month)
            {
                // Month numbers follow the EnglishMonth values. Unknown numbers return an empty
                // string.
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
        /// The date fields are copied as they are, so this is the plain Gregorian date.
        /// </summary>
        public CalendarDayIdentity ConvertFrom(DateTime date)
        {
            return new CalendarDayIdentity((byte)date.Day, (byte)date.Month, (short)date.Year);
        }

        public DateTime ConvertTo(CalendarDayIdentity identity)
        {
            return new DateTime(identity.Year, identity.Month, identity.Day);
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
    /// <summary>
    /// Uses EnglishMonth and EnglishDayOfWeek only as 1..12 and weekday indexes to pick the lunar
    /// Hijri names.
    /// </summary>
    public class GhamariCalender : ILocalCalendar
    {
        public byte NumberOfMonths
        {
            get
            {
                return 12;
            }
        }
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

        public string GetDayOfWeekName(byte dayOfWeek)
        {
            switch (dayOfWeek)
            {
                // Each Sunday-first index is paired with the name at the same position in the
                // list, so every returned name is shifted by one weekday from the input.
                case (byte)EnglishDayOfWeek.Sunday:
                    return "السبت";
                case (byte)EnglishDayOfWeek.Monday:
                    return "الأحد";
                case (byte)EnglishDayOfWeek.Tuesday:
                    return "الاثنين";
                case (byte)EnglishDayOfWeek.Wednesday:
                    return "الثلاثاء";
                case (byte)EnglishDayOfWeek.Tursday:
                    return "الأربعاء";
                case (byte)EnglishDayOfWeek.Friday:
                    return "الخميس";
                case (byte)EnglishDayOfWeek.Saturday:
                    return "الجمعة";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Copies the Gregorian fields of the date unchanged; no calendar conversion happens here.
        /// </summary>
        public CalendarDayIdentity ConvertFrom(DateTime date)
        {
            return new CalendarDayIdentity((byte)date.Day, (byte)date.Month, (short)date.Year);
        }

        public DateTime ConvertTo(CalendarDayIdentity identity)
        {
            return new DateTime(identity.Year, identity.Month, identity.Day);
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
