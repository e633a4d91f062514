namespace Solmevel.Localization
{
    /// <summary>
    /// Currency name, sign and number formatting for one locale, used alongside ILocalCalendar by
    /// ILocalFormatter.
    /// </summary>
    public interface ILocalCurrency
    {
        /// <summary>
        /// Lunar, USD, CAD; e.g. Canadian Dollar
        /// </summary>
        string CurrencyName { get; }

        /// <summary>
        /// Euro, Dollar, Riels; e.g. €uro
        /// </summary>
        string CurrencySign { get; }

        /// <summary>
        /// Formats based to the ones from a custom character helper, e.g. superscripting EURO.
        /// </summary>
        string Format(decimal number, string formatString);

        /// <summary>
        /// True if the code-base owns a lot of overrides.
        /// </summary>
        bool HasLocalFormatting { get; }
    }
}
