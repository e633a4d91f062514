/*
 * Formats whole currency amounts as digit strings grouped in threes with commas. GetFormat returns
 * the instance only for ICustomFormatter, so composite formatting routes values into the
 * three-argument Format. The ILocalCurrency overload maps a one-letter code to spelled-out words,
 * reversed grouping or normal grouping.
 */
using System;
using System.Linq;

namespace Solmevel.Localization
{
    public class CurrencyFormatter : IFormatProvider, ICustomFormatter, ILocalCurrency
    {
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

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg == null)
                return null;
            var type = arg.GetType();
            string strVal = null;
            if (type == typeof(decimal) || type == typeof(float) || type == typeof(double))
            {
                // Convert.ToUInt64 rounds floating values to a whole number and throws
                // OverflowException for values that round below zero.
                strVal = Convert.ToUInt64(arg).ToString();
            }
            else
            {
                strVal = arg.ToString();
            }
            // Rejects empty text and any non-digit, such as a negative integer's minus sign.
            if (strVal == "" || strVal.Any(n => !char.IsDigit(n)))
            {
                throw new FormatException("Invalid objec string");
            }
            string result = "";
            // Groups come from the right end first: 1234567 gives 567,234,1, with the tail taking
            // the one to three leading digits left after the loop.
            if (format == "inverse")
            {
                var i = 3;
                for (; i < strVal.Length; i += 3)
                {
                    result = result + strVal.Substring(strVal.Length - i, 3) + ",";
                }
                result += strVal.Substring(0, strVal.Length - i + 3);
            }
            else
            {
                result = strVal;
                for (var i = 3; i < strVal.Length; i += 3)
                {
                    // Each comma goes left of the previous one, so earlier positions stay valid:
                    // 1234567 becomes 1234,567 and then 1,234,567.
                    result = result.Insert(strVal.Length - i, ",");
                }
            }
            return result;
        }

        public string CurrencyName
        {
            get
            {
                return "ریال";
            }
        }

        public string CurrencySign
        {
            get
            {
                return "ریال";
            }
        }
        public string Format(decimal number, string formatString)
        {
            if (formatString == "l" || formatString == "L")
            {
                return LetterdNumber.Generate(number, LetteredNumberFormat.Normal);
            }
            else if (formatString == "i" || formatString == "I")
            {
                return this.Format("inverse", number, null);
            }
            else
            {
                return this.Format(null, number, null);
            }
        }


        public bool HasLocalFormatting
        {
            get { return true; }
        }
    }
}
