using System;

namespace Solmevel.Serialization
{
    /// <summary>
    /// XmlDerivedTypeAttribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public sealed class XmlDerivedTypeAttribute : Attribute
    {

        /// <summary>
        /// Initialize a new instance of XmlDerivedTypeAttribute class.
        /// </summary>
        /// <param name="derivedClassType">The derived class type to serialize.</param>
        /// <param name="xmlSchemaType">The XML schema type to be attached to the derived class type.</param>
        public XmlDerivedTypeAttribute(Type derivedClassType, string xmlSchemaType)
        {
            if (derivedClassType == null)
            {
                throw new ArgumentNullException("derivedClassType");
            }

            // An empty schema type string is accepted; only null is refused.
            if (xmlSchemaType == null)
            {
                throw new ArgumentNullException("xmlSchemaType");
            }

            DerivedClassType = derivedClassType;
            XmlSchemaType = xmlSchemaType;
        }

        /// <summary>
        /// Gets a derived class type.
        /// </summary>
        public Type DerivedClassType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a XML schema type corresponding to a derived class type.
        /// </summary>
        public string XmlSchemaType
        {
            get;
            private set;
        }
    }
}
