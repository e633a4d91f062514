using System;

using Solmevel.Formatting;

namespace Solmevel.Serialization
{
    /// <summary>
    /// Represents a Base64Formatter.
    /// </summary>
    internal class Base64Formatter : ICustomFormatterParser
    {

        /// <summary>
        /// Converts a byte array to its Base64 string representation.
        /// </summary>
        /// <param name="format">A format string containing formatting specifications.</param>
        /// <param name="arg">An object to format.</param>
        /// <param name="formatProvider">An object that supplies format information about the current instance.</param>
        /// <exception cref="System.NotSupportedException">The arg parameter is not a System.Byte[].</exception>
        /// <returns>
        /// The Base64 string of arg, or an empty string if arg is null.
        /// </returns>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {

            // A null value formats as an empty string, and Parse turns an empty string back into
            // null, so null round-trips.
            if (arg == null)
            {
                return "";
            }
            else if (arg is byte[])
            {
                return Convert.ToBase64String((byte[])arg);
            }
            else
            {
                // Only byte arrays are supported; any other value type is refused.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Convert string representation to an instance of specified type.
        /// </summary>
        /// <param name="format">A format string containing formatting specifications.</param>
        /// <param name="arg">String representation of an instance.</param>
        /// <param name="formatProvider">An object that supplies format information about the current instance.</param>
        /// <returns>A byte array, or null if arg is null or empty.</returns>
        public object Parse(string format, string arg, IFormatProvider formatProvider)
        {

            if (string.IsNullOrEmpty(arg))
            {

                return null;
            }
            else
            {
                // Malformed Base64 throws FormatException here; TryParse reports the same input as
                // false instead.
                return Convert.FromBase64String(arg);
            }
        }

        /// <summary>
        /// Try parse the string reporesentation into an instance of specified type.
        /// </summary>
        /// <param name="format">A format string containing formatting specifications.</param>
        /// <param name="arg">String representation of an instance.</param>
        /// <param name="formatProvider">An object that supplies format information about the current instance.</param>
        /// <param name="instance">A byte array.</param>
        /// <returns>Returns a Boolean value indicating weather the string parsing successed.</returns>
        public bool TryParse(string format, string arg, IFormatProvider formatProvider, out object instance)
        {

            bool successed = true;

            instance = null;

            // Null or empty input succeeds with a null result, mirroring Parse.
            if (!string.IsNullOrEmpty(arg))
            {
                try
                {
                    instance = Convert.FromBase64String(arg);
                }
                catch
                {
                    successed = false;
                }
            }

            return successed;
        }
    }
}
