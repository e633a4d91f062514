using System;

namespace Solmevel.Serialization
{
    /// <summary>
    /// Specifies that a property will serialized as an attribute in Xml document.
    /// </summary>
    [AttributeUsage(
    AttributeTargets.Property
    , Inherited = true
    , AllowMultiple = false
    )]
    public class XmlAttributeAttribute : XmlEntityAttribute
    {

        /// <summary>
        /// Gets a value whether sub entity is element or not.
        /// </summary>
        public override bool IsElement
        {
            get
            {
                // False means the property maps to an XML attribute rather than a child element.
                return false;
            }
        }
    }
}
