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
        /// Groups digits by three from the left offset r = length % 3, e.g. "1234567" gives r = 1
        /// and 1,234,567. The format string is ignored.
        /// </summary>
        public string Format(decimal number, string formatString)
        {
            // Uses the current culture's ToString, so a minus sign or decimal part is counted and
            // grouped like digits.
            var str = number.ToString();
            var result = new StringBuilder();
            var r = str.Length % 3;
            for (var i = 0; i < str.Length; i++)
            {
                if ((i == r || (i - r + 1) % 3 == 1) && i != 0)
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
