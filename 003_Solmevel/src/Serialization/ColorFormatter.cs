using System;
using System.Drawing;

using Solmevel.Formatting;

namespace Solmevel.Serialization
{
    /// <summary>
    /// Formats a System.Drawing.Color as its HTML text (a name or #RRGGBB) and parses it back.
    /// </summary>
    internal class ColorFormatter : ICustomFormatterParser
    {
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg is Color)
            {
                return ColorTranslator.ToHtml((Color)arg);
            }
            // Only colors are supported.
            throw new NotSupportedException();
        }

        public object Parse(string format, string arg, IFormatProvider formatProvider)
        {
            return ColorTranslator.FromHtml(arg);
        }

        public bool TryParse(string format, string arg, IFormatProvider formatProvider, out object instance)
        {
            try
            {
                instance = ColorTranslator.FromHtml(arg);
                return true;
            }
            catch
            {
                instance = null;
                return false;
            }
        }
    }
}
