using System;

using Solmevel.Formatting;

namespace Solmevel.Serialization
{
    /// <summary>
    /// Specifies that a property will serialized as the content of an element in Xml document.
    /// </summary>
    [AttributeUsage(
    AttributeTargets.Property
    , Inherited = true
    , AllowMultiple = false
    )]
    public class XmlElementContentAttribute : Attribute
    {

        /// <summary>
        /// Formatter/Parser type.
        /// </summary>
        private Type prvFormatterParser;

        /// <summary>
        /// Gets or sets a type of Formatter/Parser.
        /// </summary>
        public virtual Type FormatterParser
        {
            get
            {
                return prvFormatterParser;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("FormatterParser");
                }

                // A wrong type is rejected when the attribute is applied rather than when it is
                // used.
                if (!typeof(ICustomFormatterParser).IsAssignableFrom(value))
                {
                    throw new InvalidOperationException("Formatter/Parser Type must implement ICustomFormatter interface.");
                }

                prvFormatterParser = value;
            }
        }

        /// <summary>
        /// Formatting.
        /// </summary>
        private string prvFormatting;

        /// <summary>
        /// Gets and sets the formatting to use when rendering the attribute's value.
        /// </summary>
        public virtual string Formatting
        {
            get
            {
                return prvFormatting;
            }

            set
            {

                // Only null is refused; the empty string is accepted as a formatting value.
                if (value == null)
                {
                    throw new ArgumentNullException("Formatting");
                }

                prvFormatting = value;
            }
        }


        /// <summary>
        /// Gets a ICustomFormatterParser instance for FormatterParser proerty.
        /// </summary>
        public ICustomFormatterParser FormatterParserInstance
        {
            get
            {
                // If FormatterParser was never set, a null type is passed to the shared lookup.
                return XmlBaseAttribute.GetFormatterParserInstance(FormatterParser);
            }
        }
    }
}
