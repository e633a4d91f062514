using System;

namespace Solmevel.Formatting
{
    /// <summary>
    /// Parses instances from a string.
    /// </summary>
    public interface ICustomFormatterParser : ICustomFormatter
    {
        /// <summary>
        /// Parses in-place an object; with the string as operand (items can be seperated by char comma).
        /// </summary>
        object Parse(string format, string arg, IFormatProvider formatProvider);

        /// <summary>
        /// Parses in-place an object; with the string as operand (items can be seperated by char comma).
        /// </summary>
        bool TryParse(string format, string arg, IFormatProvider formatProvider,out object instance);
    }
}
