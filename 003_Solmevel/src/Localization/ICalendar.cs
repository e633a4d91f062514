namespace Solmevel.Localization
{
    using System;

    /// <summary>
    /// Lets name or names, be returned in any representation language a calendar provides.
    /// max numberOfMonths is 16 (17 items).
    /// </summary>
    public interface ILocalCalendar
    {
        /// <summary>
        /// Byte keeps the month count small; month arguments elsewhere are bytes too.
        /// </summary>
        byte NumberOfMonths { get; }

        /// <summary>
        /// e.g. January
        /// </summary>
        string GetMonthName(byte month);

        /// <summary>
        /// e.g. Friday
        /// </summary>
        string GetDayOfWeekName(byte dayOfWeek);

        /// <summary>
        /// Initializes a new structure from year, month & day & month name.
        /// </summary>
        CalendarDayIdentity ConvertFrom(DateTime date);

        /// <summary>
        /// Represents its year, integer for month, and an idnetifier for day.
        /// </summary>
        DateTime ConvertTo(CalendarDayIdentity identity);

        /// <summary>
        /// e.g. CalendarDayIdentity identity = validCalendar.ConvertFrom(DateTime.Now);
        /// local.Format(identity); // should output "Friday, December 26, 2014"
        /// </summary>
        string Format(CalendarDayIdentity identity, string formatString);

        /// <summary>
        /// True if the code-base owns a lot of overrides.
        /// </summary>
        bool HasLocalFormatting { get; }
    }

    /// <summary>
    /// Explicit values keep stored settings stable if members are reordered.
    /// </summary>
    public enum LetteredNumberFormat
    {
        /// <summary>
        /// Zero is the default for an uninitialized field of this enum.
        /// </summary>
        Normal = 0,
        DateSequetial = 1,
        Sequential = 2
    }
}
