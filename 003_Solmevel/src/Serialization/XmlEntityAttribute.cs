using System;

using Solmevel.Formatting;

namespace Solmevel.Serialization
{
    /// <summary>
    /// Base class for entity attribute classes.
    /// </summary>
    public abstract class XmlEntityAttribute : XmlBaseAttribute
    {

        /// <summary>
        /// Gets a value whether sub entity is element or not.
        /// </summary>
        public abstract bool IsElement { get; }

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

                // The check is made here so that a wrong type fails when the attribute is applied,
                // not later when it is first used for formatting.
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

                // The empty string is accepted; only null is refused.
                if (value == null)
                {
                    throw new ArgumentNullException("Formatting");
                }

                prvFormatting = value;
            }
        }


        /// <summary>
        /// Gets or sets the order of which the entity should occur in a sequence.
        /// </summary>
        public uint Order
        {
            // The order is unsigned, so negative values cannot be expressed.
            get;
            set;
        }


        /// <summary>
        /// Gets a ICustomFormatterParser instance for FormatterParser proerty.
        /// </summary>
        public ICustomFormatterParser FormatterParserInstance
        {
            get
            {
                // If no FormatterParser has been set, a null type is passed to the shared lookup.
                return GetFormatterParserInstance(FormatterParser);
            }
        }

        /// <summary>
        /// Initialize a new instance of Solmevel.Serialization.XmlEntityAttribute class.
        /// </summary>
        protected XmlEntityAttribute()
            : base()
        {
        }
    }
}
