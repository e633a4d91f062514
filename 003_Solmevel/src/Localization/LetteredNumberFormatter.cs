/*
 * Lets composite formatting spell numbers in words: a format of DateSequential or Sequential picks
 * the ordinal styles, and anything else picks the plain one. The argument goes through
 * Convert.ToInt64, so numeric strings are spelled too, while values that cannot convert fall back
 * to their own ToString.
 */
using System;
using System.Globalization;

namespace Solmevel.Localization
{
    public class LetteredNumberFormatter:ICustomFormatter, IFormatProvider
    {
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg == null)
            {
                return string.Empty;
            }
            var realFormat = LetteredNumberFormat.Normal;
            if (format == "DateSequential")
                realFormat = LetteredNumberFormat.DateSequetial;
            else if (format == "Sequential")
                realFormat = LetteredNumberFormat.Sequential;
            long number;
            try
            {
                // OverflowException for values beyond the long range is not caught by the filter
                // and propagates.
                number = Convert.ToInt64(arg);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException)
            {
                var formattable = arg as IFormattable;
                return formattable != null ? formattable.ToString(format, CultureInfo.CurrentCulture) : arg.ToString();
            }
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
