namespace Solmevel.Localization
{
    /// <summary>
    /// Days of the week, Sunday first, numbered from 0.
    /// </summary>
    public enum EnglishDayOfWeek : byte
    {
        Sunday = 0,
        Monday,
        Tuesday,
        Wednesday,
        Tursday,
        Friday,
        Saturday
    }
}
