namespace Solmevel.Localization
{
    /// <summary>
    /// Provides string overrides, adding custom identifiers.
    /// </summary>
    public interface ILocalFormatter
    {
        /// <summary>
        /// for some calendar and currencies, or other local things, you must configure some things yourself then.
        /// e.g. if you want to have another characterset used for the Euro sign instead of the normal Dutch €, then you would attempt that here.
        /// </summary>
        string Format(object obj, ILocalCalendar localCalendar, ILocalCurrency localCurrency, string formatting);
    }
}
