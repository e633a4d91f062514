using System;

namespace Solmevel.Serialization
{
    /// <summary>
    /// Represents a Base64 element xml attribute. This class cannot be inherited.
    /// </summary>
    public sealed class XmlBase64ElementAttribute : XmlElementAttribute
    {

        /// <summary>
        /// Gets a Formatting. This property actually cannot be set.
        /// </summary>
        public override string Formatting
        {
            get
            {
                // The setter always throws, so Formatting stays null.
                return base.Formatting;
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets a type of Base64Formatter. This property actually cannot be set.
        /// </summary>
        public override Type FormatterParser
        {
            get
            {
                // The Base64 formatter is fixed; a named FormatterParser argument throws
                // NotSupportedException when the attribute is instantiated.
                return typeof(Base64Formatter);
            }

            set
            {
                throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Initialize a new instance of Solmevel.Serialization.XmlBase64ElementAttribute class.
        /// </summary>
        public XmlBase64ElementAttribute()
            : base()
        {
        }
    }
}
