/*
 * Converts between a nullable DateTime and ShamsiDate text for bindings. Text is formatted with
 * the parameters string, or with ShamsiDate's default ToString when parameters is empty. A null
 * value or any exception yields an empty string. Converting back returns null when the text fails
 * to parse.
 */
using System;
using Solmevel.Presentation.Markup;
using Solmevel.Localization;

namespace Minolin.Face.App {
    public class TwoDigitShamsiDateToDateTimeStringConverter : MarkupValueConverterBase<DateTime?, string, string> {
        protected override string ConvertOverride(DateTime? value, string parameters) {
            if (!value.HasValue) {
                return "";
            }
            else {
                try {
                    if(!string.IsNullOrEmpty(parameters)){
                        return ShamsiDate.FromGregorian(value.Value).ToString(parameters, null);
                    }
                    else {
                        return ShamsiDate.FromGregorian(value.Value).ToString();
                    }
                }
                catch {
                    return "";
                }
            }
        }
        protected override DateTime? ConvertBackOverride(string value, string parameters) {
            ShamsiDate date;
            if (ShamsiDate.TryParse(value, out date)) {
                // A year below 100 is taken as two digits, so 99 becomes 1399. A year of 100 or
                // more is kept as parsed.
                if (date.Year < 100) {
                    date.Year += 1300;
                }
                return date.ToDateTime();
            }
            else {
                return null;
            }
        }
    }
}
