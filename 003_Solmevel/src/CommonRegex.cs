using System.Text.RegularExpressions;

namespace Solmevel
{
    /// <summary>
    /// Patterns shared by the logger and the XML serialization.
    /// </summary>
    public static class CommonRegex
    {
        /// <summary>
        /// A file's base name: any characters that Windows allows in a file name.
        /// </summary>
        public const string FileName = @"[^\\/:\*\?""<>\|]+";

        /// <summary>
        /// A valid XML element or attribute name (without a namespace prefix).
        /// </summary>
        public static readonly Regex XmlName = new Regex(@"^[_\p{L}][\p{L}\p{Nd}_\-\.]*$", RegexOptions.Compiled);
    }
}
