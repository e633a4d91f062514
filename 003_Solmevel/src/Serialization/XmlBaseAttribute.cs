using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

using Solmevel.Formatting;

namespace Solmevel.Serialization
{
    /// <summary>
    /// Base class for entity attribute classes.
    /// </summary>
    public abstract class XmlBaseAttribute : Attribute
    {

        /// <summary>
        /// XmlName regex.
        /// </summary>
        private static readonly Regex XmlName = CommonRegex.XmlName;
        /// <summary>
        /// Cache container for CustomFormatterParsers.
        /// </summary>
        private static readonly Dictionary<Type, ICustomFormatterParser> CustomFormatterParsers = new Dictionary<Type, ICustomFormatterParser>();


        /// <summary>
        /// Create an instance of specified type (process parameter must implement ICustomFormatterParser interface).
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>ICustomFormatterParse instance.</returns>
        internal static ICustomFormatterParser GetFormatterParserInstance(Type type)
        {
            // Hands out one shared formatter/parser instance per type, created on first use
            // through its parameterless constructor.
            ICustomFormatterParser custFormatterParse = null;

            // The lock covers the lookup, the creation and the Add together, so two threads can
            // never both construct and add the same type.
            lock (CustomFormatterParsers)
            {

                if (CustomFormatterParsers.ContainsKey(type))
                {
                    custFormatterParse = CustomFormatterParsers[type];
                }
                else
                {

                    ConstructorInfo ctorInfo = type.GetConstructor(Type.EmptyTypes);

                    if (ctorInfo == null)
                    {
                        throw new InvalidOperationException("Type '" + type.FullName + "' must have a default constructor.");
                    }

                    // If the type does not implement ICustomFormatterParser, the "as" cast yields
                    // null, and that null is cached and returned for the type from then on.
                    custFormatterParse = ctorInfo.Invoke(null) as ICustomFormatterParser;

                    CustomFormatterParsers.Add(type, custFormatterParse);
                }
            }

            return custFormatterParse;
        }

        /// <summary>
        /// Name.
        /// </summary>
        private string prvName;

        /// <summary>
        /// Check valid XML name.
        /// </summary>
        /// <param name="value">Checked name value.</param>
        protected static void CheckValidXmlName(string value)
        {

            // "items" is rejected even though it is a valid XML name, because it is the default
            // list container element name.
            if (string.IsNullOrEmpty(value) || !XmlName.IsMatch(value) || value == "items")
            {
                throw new InvalidOperationException("Invalid name");
            }
        }

        /// <summary>
        /// Gets and sets the name of the XML element or attribute.
        /// </summary>
        public string Name
        {
            get
            {
                return prvName;
            }

            set
            {

                // Setting null or an empty string throws, so a name or prefix can never be cleared
                // back to null through this setter.
                CheckValidXmlName(value);

                prvName = value;
            }
        }


        /// <summary>
        /// Prefix.
        /// </summary>
        private string prvPrefix;

        /// <summary>
        /// Gets and sets the prefix of the XML element or attribute that will be used for Xml serialization.
        /// </summary>
        public string Prefix
        {
            get
            {
                return prvPrefix;
            }

            set
            {

                CheckValidXmlName(value);

                prvPrefix = value;
            }
        }

        /// <summary>
        /// Gets the full name (prefix:localName, or localName (has no prefix)) of the XML element or attribute.
        /// This property is read only.
        /// </summary>
        public string FullName
        {
            get
            {
                string str = "";

                // With no prefix, FullName is just the name. For example, Prefix "ns" and Name "a"
                // give "ns:a", while Name "a" alone gives "a".
                if (prvPrefix != null)
                {
                    str = str + prvPrefix + ":";
                }

                str += prvName;

                return str;
            }
        }


        /// <summary>
        /// Initialize a new instance of Solmevel.Serialization.XmlBaseAttribute class.
        /// </summary>
        protected XmlBaseAttribute()
            : base()
        {
        }
    }
}
