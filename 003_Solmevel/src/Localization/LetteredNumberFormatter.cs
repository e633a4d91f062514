using System;

namespace Solmevel.Localization
{
    public class LetteredNumberFormatter:ICustomFormatter, IFormatProvider
    {
        /// <summary>
        /// Maps "DateSequential"/"Sequential" to the matching format; any other format string
        /// spells plain numbers.
        /// </summary>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg == null)
            {
                throw new ArgumentNullException("arg");
            }
            var realFormat = LetteredNumberFormat.Normal;
            if (format == "DateSequential")
                realFormat = LetteredNumberFormat.DateSequetial;
            else if (format == "Sequential")
                realFormat = LetteredNumberFormat.Sequential;
            // Convert.ToInt64 rounds fractions and throws for values outside long.
            long number =(long) Convert.ToInt64(arg);
            return LetterdNumber.Generate(number, realFormat);
        }
        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
            {
                return this;
            }
            else
            {
                return null;
            }
        }
    }
}
