using System;

namespace Solmevel.Serialization
{
    /// <summary>
    /// Represents a Base64 ElementContent xml attribute. This class cannot be inherited.
    /// </summary>
    public sealed class XmlBase64ElementContentAttribute : XmlElementContentAttribute
    {

        /// <summary>
        /// Gets a Formatting. This property actually cannot be set.
        /// </summary>
        public override string Formatting
        {
            get
            {
                // The setter always throws, so this getter always returns null.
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
                // The formatter is fixed to Base64, so setting it in attribute usage throws when
                // the attribute is instantiated.
                return typeof(Base64Formatter);
            }

            set
            {
                throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Initialize a new instance of Solmevel.Serialization.XmlBase64ElementContentAttribute class.
        /// </summary>
        public XmlBase64ElementContentAttribute()
            : base()
        {

        }
    }
}
