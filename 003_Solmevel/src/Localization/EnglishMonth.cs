/*
 * January is 1 and December 12, so a cast gives the month number that DateTime.Month uses.
 */
namespace Solmevel.Localization
{
    /// <summary>
    /// Gregorian months, numbered from 1.
    /// </summary>
    public enum EnglishMonth : byte
    {
        January = 1,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        Septamber,
        October,
        Novamber,
        December
    }
}
