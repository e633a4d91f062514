using System;

namespace Solmevel.Serialization
{
    /// <summary>
    /// Represents a color xml attribute. This class cannot be inherited.
    /// </summary>
    public sealed class XmlColorAttributeAttribute : XmlAttributeAttribute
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
        /// Gets a type of ColorFormatter. This property actually cannot be set.
        /// </summary>
        public override Type FormatterParser
        {
            get
            {
                // The color formatter is fixed; assigning this property throws when the attribute
                // is instantiated.
                return typeof(ColorFormatter);
            }

            set
            {
                throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Initialize a new instance of Solmevel.Serialization.XmlColorAttributeAttribute class.
        /// </summary>
        public XmlColorAttributeAttribute()
            : base()
        {

        }
    }
}
