using System;

namespace Solmevel.Serialization
{
    /// <summary>
    /// Specifies that a property will serialized as a sub element in Xml document.
    /// </summary>
    [AttributeUsage(
    AttributeTargets.Property
    , Inherited = true
    , AllowMultiple = false
    )]
    public class XmlElementAttribute : XmlEntityAttribute, IListSpecific
    {

        /// <summary>
        /// Gets a value whether sub entity is element or not.
        /// </summary>
        public override bool IsElement
        {
            get
            {
                return true;
            }
        }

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

                // As with the other name setters, assigning "items" throws; it can only be reached
                // as the default value.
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

                // A null prefix leaves just the local name, for example "items".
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
        /// Gets and sets the prefix of the item XML element that will be used for Xml serialization.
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

                // For example, ItemPrefix "p" gives "p:item".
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
