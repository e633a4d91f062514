/*
 * Spells whole numbers in words taken from the static tables, in three styles: Normal;
 * DateSequetial, which ends on an ordinal word; and Sequential, which also appends seqprefix. Each
 * public Generate overload turns its number into a plain digit string, adds the negative word for
 * values below zero, and hands the digits on. GeneratePrivate splits up to 18 digits into a high
 * and a low nine-digit half joined by the billion word. SubBillion splits nine digits into
 * millions, thousands and units groups, and SubThouzand spells each three-digit group. The added
 * flag passed down tells each level whether a separator must precede its first word.
 */
using System;
namespace Solmevel.Localization
{
    public static class LetterdNumber
    {
        /// <summary>
        /// These tables are indexed by a single digit from 0 to 9. Index 0 is empty, so a zero
        /// digit adds no word. Each seq table holds the ordinal form of the matching word.
        /// </summary>
        private static string[] hundreds = new string[] { "", "یکصد", "دویست", "سیصد", "چهارصد", "پانصد", "ششصد", "هفتصد", "هشتصد", "نهصد"
            };
        private static string[] seqhundreds = new string[] { "", "صدم", "دویستم", "سیصدم", "چهارصدم", "پانصدم", "ششصدم", "هفتصدم", "هشتصدم", "نهصدم"
            };
        private static string[] tens = new string[] { "", "ده", "بیست", "سی", "چهل", "پنجاه", "شصت", "هفتاد", "هشتاد", "نود"
            };
        private static string[] seqtens = new string[] { "", "دهم", "بیستم", "سیم", "چهلم", "پنجاهم", "شصتم", "هفتادم", "هشتادم", "نودم"
            };

        private static string[] digits = new string[] { "", "یک", "دو", "سه", "چهار", "پنج", "شش", "هفت", "هشت", "نه"
            };
        private static string[] seqdigits = new string[] { "", "یکم", "دوم", "سوم", "چهارم", "پنجم", "ششم", "هفتم", "هشتم", "نهم"
            };
        /// <summary>
        /// Teens from 10 to 19, indexed by the units digit when the tens digit is 1.
        /// </summary>
        private static string[] ten = new string[] { "ده", "یازده", "دوازده", "سیزده", "چهارده", "پانزده", "شانزده", "هفده", "هجده", "نوزده"
            };
        private static string[] seqten = new string[] { "دهم", "یازدهم", "دوازدهم", "سیزدهم", "چهاردهم", "پانزدهم", "شانزدهم", "هفدهم", "هجدهم", "نوزدهم"
            };
        private static string zero = "صفر";
        private static string seqzero = "صفرم";
        private static string thousand = "هزار";
        private static string seqthousand = "هزارم";
        private static string million = "میلیون";
        private static string seqmillion = "میلیونم";
        private static string billion = "میلیارد";
        private static string seqbillion = "میلیاردم";
        private static string seperator = "و";
        private static string negative = "منفی";
        /// <summary>
        /// Appended after an ordinal word only in Sequential format, never in DateSequetial.
        /// </summary>
        private static string seqprefix = "ین";
        /// <summary>
        /// F0 rounds to a whole number with no group separators, so only digits reach
        /// GeneratePrivate. Negatives spell the magnitude after the negative word.
        /// </summary>
        public static string Generate(decimal number, LetteredNumberFormat format)
        {
            if (number >= 0)
            {
                return GeneratePrivate(number.ToString("F0"), format);
            }
            else
            {
                return negative + " " + GeneratePrivate((-number).ToString("F0"), format);
            }
        }
        public static string Generate(int number, LetteredNumberFormat format)
        {
            if (number >= 0)
            {
                return GeneratePrivate(number.ToString(), format);
            }
            else
            {
                return negative + " " + GeneratePrivate((-number).ToString(), format);
            }
        }
        public static string Generate(uint number, LetteredNumberFormat format)
        {

            return GeneratePrivate(number.ToString(), format);
        }
        /// <summary>
        /// Non-negative values go through GeneratePrivate, so zero gives the zero word. The same
        /// holds for sbyte, byte and ushort.
        /// </summary>
        public static string Generate(short number, LetteredNumberFormat format)
        {
            if (number >= 0)
            {
                return GeneratePrivate(number.ToString(), format);
            }
            else
            {
                // Negation promotes to int, so short.MinValue gives 32768 without overflow. The
                // result goes straight to SubBillion, which pads it to nine digits.
                return negative + " " + SubBillion((-number).ToString(), false, format);
            }
        }
        public static string Generate(ushort number, LetteredNumberFormat format)
        {
            return GeneratePrivate(number.ToString(), format);
        }
        public static string Generate(byte number, LetteredNumberFormat format)
        {
            return GeneratePrivate(number.ToString(), format);
        }
        public static string Generate(sbyte number, LetteredNumberFormat format)
        {
            if (number >= 0)
            {
                return GeneratePrivate(number.ToString(), format);
            }
            else
            {
                // -number is an int, so sbyte.MinValue gives 128, which fits the three digits
                // SubThouzand accepts.
                return negative + " " + SubThouzand((-number).ToString(), false, format);
            }
        }
        public static string Generate(long number, LetteredNumberFormat format)
        {

            // Values of 19 digits, from 10^18 upward, fail the 18-digit limit in GeneratePrivate.
            // Any exception from the call is rethrown as OverflowException with the original as
            // the inner exception.
            try
            {
                if (number >= 0)
                {
                    return GeneratePrivate(number.ToString(), format);

                }
                else
                {
                    return negative + " " + GeneratePrivate((-number).ToString(), format);
                }

            }
            catch (Exception ex)
            {
                throw new OverflowException("Number must be 18 digits maximum.", ex);
            }
        }
        public static string Generate(ulong number, LetteredNumberFormat format)
        {

            try
            {
                return GeneratePrivate(number.ToString(), format);
            }
            catch (Exception ex)
            {
                throw new OverflowException("Number must be 18 digits maximum.", ex);
            }
        }
        /// <summary>
        /// The shorthand overloads from here on all use the Normal format.
        /// </summary>
        public static string Generate(int number)
        {
            return Generate(number, LetteredNumberFormat.Normal);
        }
        public static string Generate(uint number)
        {
            return Generate(number, LetteredNumberFormat.Normal);
        }
        public static string Generate(short number)
        {
            return Generate(number, LetteredNumberFormat.Normal);
        }
        public static string Generate(ushort number)
        {
            return Generate(number, LetteredNumberFormat.Normal);
        }
        public static string Generate(byte number)
        {
            return Generate(number, LetteredNumberFormat.Normal);
        }
        public static string Generate(sbyte number)
        {
            return Generate(number, LetteredNumberFormat.Normal);
        }
        public static string Generate(long number)
        {
            return Generate(number, LetteredNumberFormat.Normal);
        }
        public static string Generate(ulong number)
        {
            return Generate(number, LetteredNumberFormat.Normal);
        }
        private static string GeneratePrivate(string number, LetteredNumberFormat format)
        {
            // Zero is handled before the group logic because every group of a zero spells to an
            // empty string, so the general path would return nothing.
            if (number == "0")
            {
                switch (format)
                {
                    case LetteredNumberFormat.Normal: return zero;
                    case LetteredNumberFormat.DateSequetial: return seqzero;
                    case LetteredNumberFormat.Sequential: return seqzero + seqprefix;
                }

            }
            // Eighteen digits make two nine-digit halves; longer input throws
            // IndexOutOfRangeException.
            if (number.Length > 18)
            {
                throw new IndexOutOfRangeException("Maximum 18 digits allowed.");
            }
            string result = "";
            if (number.Length > 9)
            {
                // The high part is everything before the lowest nine digits.
                var start = number.Length - 9;
                // The low nine digits fit an int. When they are all zero in an ordinal format, the
                // ordinal billion word ends the number, e.g. 5000000000 gives digits[5] + " " +
                // seqbillion.
                if (int.Parse(number.Substring(start, 9)) == 0 && format != LetteredNumberFormat.Normal)
                {
                    result = result + SubBillion(number.Substring(0, start), false, LetteredNumberFormat.Normal) + " " + seqbillion;
                    if (format == LetteredNumberFormat.Sequential)
                        result += seqprefix;
                }
                else
                {
                    // The high part is always spelled in Normal form. The low part is passed added
                    // = true, so its first word is joined after billion with " " + seperator + "
                    // ". A zero low part in Normal format spells to nothing, and the result ends
                    // with billion.
                    result = result + SubBillion(number.Substring(0, start), false, LetteredNumberFormat.Normal) + " " + billion + SubBillion(number.Substring(start, 9), true, format);
                }
            }
            else
            {
                result += SubBillion(number, false, format);
            }
            return result;
        }
        /// <summary>
        /// Spells up to nine digits as three groups: millions, thousands and units. The added flag
        /// says whether words already precede, so the first nonempty group gets a separator only
        /// then; after any nonempty group it is set so that later groups are joined.
        /// </summary>
        private static string SubBillion(string number, bool added, LetteredNumberFormat format)
        {
            if (number.Length > 9)
            {
                throw new IndexOutOfRangeException("Maximum 9 digits allowed.");
            }
            if (number.Length < 9)
                number = new string('0', 9 - number.Length) + number;
            string result = "";
            // Only the units group takes the requested format. The millions and thousands groups
            // are spelled in Normal form, and any ordinal ending goes on their scale word instead.
            var localFormat = LetteredNumberFormat.Normal;
            for (var i = 0; i < 3; i++)
            {
                if (i == 2)
                {
                    localFormat = format;
                }
                var res = SubThouzand(number.Substring(i * 3, 3), added, localFormat);
                if (res != "")
                {
                    switch (i)
                    {
                        case 2:
                            result += res;
                            break;
                        case 1:
                            {

                                // When the units group is zero in an ordinal format, the thousand
                                // word becomes the ordinal one and i = 2 ends the loop, since
                                // nothing follows.
                                if (int.Parse(number.Substring(6, 3)) == 0 && format != LetteredNumberFormat.Normal)
                                {
                                    result = result + res + " " + seqthousand;
                                    if (format == LetteredNumberFormat.Sequential)
                                        result += seqprefix;
                                    i = 2;
                                }
                                else
                                {

                                    // Example, 2005 in Normal: it is padded to 000002005 and the
                                    // millions group is empty. This group gives digits[2] + " " +
                                    // thousand, and the units group adds " " + seperator + " " +
                                    // digits[5].
                                    result = result + res + " " + thousand;
                                }
                                break;
                            }
                        case 0:
                            {
                                // The same rule applies one level up: if the last six digits are
                                // zero in an ordinal format, the million word takes its ordinal
                                // form and the loop ends.
                                if (int.Parse(number.Substring(3, 6)) == 0 && format != LetteredNumberFormat.Normal)
                                {
                                    result = result + res + " " + seqmillion;
                                    if (format == LetteredNumberFormat.Sequential)
                                        result += seqprefix;
                                    i = 2;

                                }
                                else
                                {
                                    result = result + res + " " + million;
                                }
                                break;
                            }
                    }

                    added = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Spells three digits as hundreds, tens and units, each from its table, joined with the
        /// separator once added is true. In an ordinal format only the last nonzero word is
        /// ordinal: whichever position is followed by zeros uses its seq table and sets i = 2 to
        /// stop.
        /// </summary>
        private static string SubThouzand(string number, bool added, LetteredNumberFormat format)
        {
            if (number.Length > 3)
            {
                throw new IndexOutOfRangeException("Maximum 3 digits allowed.");
            }
            if (number.Length < 3)
                number = new string('0', 3 - number.Length) + number;
            string result = "";
            string res = null;
            for (var i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 2:
                        {
                            if (format == LetteredNumberFormat.Normal)
                                res = digits[int.Parse(number.Substring(2, 1))];
                            else
                            {
                                res = seqdigits[int.Parse(number.Substring(2, 1))];
                                if (format == LetteredNumberFormat.Sequential)
                                    res += seqprefix;
                            }
                            break;
                        }
                    case 1:
                        {
                            var tensVal = int.Parse(number.Substring(1, 1));
                            // A tens digit of 1 takes the teens table with the units digit as
                            // index, and i++ skips the units step, e.g. 115 gives hundreds[1] + "
                            // " + seperator + " " + ten[5].
                            if (tensVal == 1)
                            {
                                if (format == LetteredNumberFormat.Normal)
                                    res = ten[int.Parse(number.Substring(2, 1))];
                                else
                                {
                                    res = seqten[int.Parse(number.Substring(2, 1))];
                                    if (format == LetteredNumberFormat.Sequential)
                                        res += seqprefix;
                                }
                                i++;
                            }
                            else
                            {
                                // Example, 120 in DateSequetial: hundreds[1] first, then
                                // seqtens[2] here because the units digit is 0, joined by the
                                // separator, and the units step is skipped.
                                if (int.Parse(number.Substring(2, 1)) == 0 && format != LetteredNumberFormat.Normal)
                                {
                                    res = seqtens[tensVal];
                                    if (format == LetteredNumberFormat.Sequential)
                                        res += seqprefix;
                                    i = 2;
                                }
                                else
                                {

                                    // tens[0] is empty, so a zero tens digit adds neither a word
                                    // nor a separator.
                                    res = tens[tensVal];
                                }
                            }
                            break;
                        }
                    case 0:
                        {
                            if (int.Parse(number.Substring(1, 2)) == 0 && format != LetteredNumberFormat.Normal)
                            {
                                res = seqhundreds[int.Parse(number.Substring(0, 1))];
                                if (format == LetteredNumberFormat.Sequential)
                                    res += seqprefix;
                                i = 2;
                            }
                            else
                            {

                                res = hundreds[int.Parse(number.Substring(0, 1))];
                            }
                            break;
                        }
                }
                // Empty pieces are skipped, so zero digits never produce a stray separator.
                if (res != "")
                {
                    if (added)
                    {
                        result = result + " " + seperator + " " + res;
                    }
                    else
                    {
                        result += res;
                    }
                    added = true;
                }
            }
            return result;
        }
    }
}
