using System;
using System.Drawing;

using Solmevel.Formatting;

namespace Solmevel.Serialization
{
    /// <summary>
    /// TypeFormatterParserAttribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class TypeFormatterParserAttribute : Attribute
    {
        /// <summary>
        /// Initialize a new instance of TypeFormatterParserAttribute class.
        /// </summary>
        /// <param name="targetType">Target type.</param>
        /// <param name="formatterParser">Formatted/Parser type.</param>
        public TypeFormatterParserAttribute(Type targetType, Type formatterParser)
        {
            if (targetType == null)
            {
                throw new ArgumentNullException("targetType");
            }

            if (formatterParser == null)
            {
                throw new ArgumentNullException("formatterParser");
            }

            if (!typeof(ICustomFormatterParser).IsAssignableFrom(formatterParser))
            {
                throw new InvalidOperationException("Formatter/Parser Type must implement ICustomFormatter interface.");
            }

            TargetType = targetType;
            // Only the type is stored here; the instance is resolved through the shared cache
            // every time FormatterParser is read.
            prvFormatterParser = formatterParser;
        }

        /// <summary>
        /// Gets a target type.
        /// </summary>
        public virtual Type TargetType
        {
            get;
            protected set;
        }

        private Type prvFormatterParser;

        /// <summary>
        /// Gets a instance of Formatter Parser.
        /// </summary>
        public ICustomFormatterParser FormatterParser
        {
            get
            {
                return XmlBaseAttribute.GetFormatterParserInstance(prvFormatterParser);
            }
        }
    }

    /// <summary>
    /// ColorTypeFormatterParserAttribute
    /// </summary>
    public class ColorTypeFormatterParserAttribute : TypeFormatterParserAttribute
    {
        /// <summary>
        /// Initialize a new instance of ColorTypeFormatterParserAttribute class.
        /// </summary>
        public ColorTypeFormatterParserAttribute() : base(typeof(Color), typeof(ColorFormatter)) { }
    }

    /// <summary>
    /// Specify that allow an entity of wrapped Type to be serialized. This class cannot be inherited.
    /// </summary>
    [AttributeUsage(
    AttributeTargets.Class
    , Inherited = true
    , AllowMultiple = false
    )]
    public sealed class XmlSerializableAttribute : XmlBaseAttribute, IListSpecific
    {

        /// <summary>
        /// Gets and sets the name of the list container XML element of the list data.
        /// </summary>
        public string ListContainerElementName
        {
            get
            {
                return prvListContainerElementName;
            }

            set
            {

                // The setter rejects "items" as a name, so that default can only come from the
                // field initializer.
                CheckValidXmlName(value);

                prvListContainerElementName = value;
            }
        }

        private string prvListContainerPrefix = null;

        /// <summary>
        /// Gets and sets the prefix of the list XML element that will be used for Xml serialization.
        /// </summary>
        public string ListContainerPrefix
        {
            get
            {
                return prvListContainerPrefix;
            }

            set
            {

                CheckValidXmlName(value);

                prvListContainerPrefix = value;
            }
        }

        /// <summary>
        /// The list container element may be wrapped in an enclosing element. To find out its full name,
        /// use this property.
        /// </summary>
        public string ListContainerFullName
        {
            get
            {
                string str = "";

                // With no prefix the full name is the bare element name, for example "items"; with
                // prefix "p" it is "p:items".
                if (prvListContainerPrefix != null)
                {
                    str = str + prvListContainerPrefix + ":";
                }

                str += prvListContainerElementName;

                return str;
            }
        }

        /// <summary>
        /// Gets and sets the name of the target item element of each serialized object.
        /// </summary>
        public string ItemElementName
        {
            get
            {
                return prvItemElementName;
            }

            set
            {

                CheckValidXmlName(value);

                prvItemElementName = value;
            }
        }

        private string prvItemPrefix;

        /// <summary>
        /// Gets and sets the prefix of the Item XML element that will be used for Xml serialization.
        /// </summary>
        public string ItemPrefix
        {
            get
            {
                return prvItemPrefix;
            }

            set
            {

                CheckValidXmlName(value);

                prvItemPrefix = value;
            }
        }

        /// <summary>
        /// The item element may be wrapped in a enclosing element or not. To find out its full name,
        /// use this property.
        /// </summary>
        public string ItemFullName
        {
            get
            {
                string str = "";

                // For example, prefix "p" and the default item name give "p:item".
                if (prvItemPrefix != null)
                {
                    str = str + prvItemPrefix + ":";
                }

                str += prvItemElementName;

                return str;
            }
        }


        // list container element name.
        private string prvListContainerElementName = "items";

        // target item element name.
        private string prvItemElementName = "item";
    }
}
