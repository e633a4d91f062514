using System.Globalization;
using System.Linq;
using System.Text;

namespace Solmevel.Localization
{
    public class InternationalCurrency : ILocalCurrency
    {
        public string CurrencyName
        {
            get
            {
                return "Dollars";
            }
        }

        public string CurrencySign
        {
            get
            {
                return "$";
            }
        }
       
        /// <summary>
        /// Groups the integer digits by three from the left offset r = digits % 3, e.g. "1234567"
        /// gives r = 1 and 1,234,567. The format string is ignored.
        /// </summary>
        public string Format(decimal number, string formatString)
        {
            // Uses the current culture's ToString; the minus sign and the decimal part are kept
            // out of the grouping.
            var str = number.ToString();
            var result = new StringBuilder();
            var start = number < 0 ? NumberFormatInfo.CurrentInfo.NegativeSign.Length : 0;
            var end = str.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            if (end < 0) end = str.Length;
            var r = (end - start) % 3;
            for (var i = 0; i < str.Length; i++)
            {
                if (i > start && i < end && (i - start - r) % 3 == 0)
                {
                    result.Append(',');
                }
                result.Append(str[i]);
            }
            return result.ToString();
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
