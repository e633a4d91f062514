using System;
using System.Globalization;
using System.Text;

namespace Solmevel.Localization
{
    /// <summary>
    /// A Persian (solar Hijri) date, converted through the Framework's PersianCalendar.
    /// </summary>
    [Serializable]
    public struct ShamsiDate
    {
        private static readonly PersianCalendar prvCalendar = new PersianCalendar();

        public ShamsiDate(ushort year, byte month, byte day)
        {
            Year = year;
            Month = month;
            Day = day;
        }

        public ushort Year { get; set; }

        public byte Month { get; set; }

        public byte Day { get; set; }

        public static ShamsiDate FromGregorian(DateTime dateTime)
        {
            return new ShamsiDate((ushort)prvCalendar.GetYear(dateTime), (byte)prvCalendar.GetMonth(dateTime), (byte)prvCalendar.GetDayOfMonth(dateTime));
        }

        public static byte DaysInMonth(byte month, ushort year)
        {
            return (byte)prvCalendar.GetDaysInMonth(year, month);
        }

        /// <summary>
        /// The Gregorian date at midnight. Throws ArgumentOutOfRangeException for a day that does
        /// not exist.
        /// </summary>
        public DateTime ToDateTime()
        {
            return prvCalendar.ToDateTime(Year, Month, Day, 0, 0, 0, 0);
        }

        /// <summary>
        /// Reads year/month/day separated by '/' or '-'. A two-digit year stays as it is (95 is
        /// year 95); callers that mean 13xx add 1300. Throws FormatException for bad text.
        /// </summary>
        public static ShamsiDate Parse(string s)
        {
            if (s == null) { throw new ArgumentNullException(nameof(s)); }
            ShamsiDate date;
            if (!TryParse(s, out date)) { throw new FormatException("Input string is not in a correct format"); }
            return date;
        }

        public static bool TryParse(string s, out ShamsiDate date)
        {
            date = new ShamsiDate();
            if (s == null) { return false; }
            var parts = s.Trim().Split('/', '-');
            ushort year;
            byte month, day;
            if (parts.Length != 3
                || !ushort.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out year)
                || !byte.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out month)
                || !byte.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out day)
                || year == 0 || year > 9378 || month < 1 || month > 12 || day < 1 || day > DaysInMonth(month, year))
            {
                return false;
            }
            date = new ShamsiDate(year, month, day);
            return true;
        }

        /// <summary>Returns the date as yyyy/MM/dd.</summary>
        public override string ToString()
        {
            return ToString("yyyy/MM/dd");
        }

        /// <summary>
        /// y stands for the year, M or m for the month and d for the day; a run of the letter sets
        /// the number of digits ("yy" is the last two digits of the year). Other characters are
        /// copied.
        /// </summary>
        public string ToString(string format)
        {
            if (string.IsNullOrEmpty(format)) { return ToString(); }
            var builder = new StringBuilder();
            for (int i = 0; i < format.Length;)
            {
                char c = format[i];
                int count = 1;
                while (i + count < format.Length && format[i + count] == c) { count++; }
                switch (c)
                {
                    case 'y':
                        var year = Year.ToString("D" + count, CultureInfo.InvariantCulture);
                        builder.Append(count == 2 ? year.Substring(year.Length - 2) : year);
                        break;
                    case 'M':
                    case 'm':
                        builder.Append(Month.ToString("D" + count, CultureInfo.InvariantCulture));
                        break;
                    case 'd':
                        builder.Append(Day.ToString("D" + count, CultureInfo.InvariantCulture));
                        break;
                    default:
                        builder.Append(c, count);
                        break;
                }
                i += count;
            }
            return builder.ToString();
        }

        public string ToString(string format, IFormatProvider provider)
        {
            return ToString(format);
        }
    }
}
