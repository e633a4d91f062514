using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Resources;

namespace Solmevel.Serialization
{
    /// <summary>
    /// XmlSchemaReferenceAttribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class XmlSchemaReferenceAttribute : Attribute
    {

        /// <summary>
        /// Initialize a new instance of XmlSchemaReferenceAttribute class.
        /// </summary>
        /// <param name="schemaUri">XML schema URI.</param>
        public XmlSchemaReferenceAttribute(string schemaUri)
        {

            if (schemaUri == null)
            {
                throw new ArgumentNullException("schemaUri");
            }

            // The relative form is allowed, so the path is resolved against the current working
            // directory when File.ReadAllText reads it.
            if (!Uri.IsWellFormedUriString(schemaUri, UriKind.RelativeOrAbsolute))
            {
                throw new InvalidOperationException("Invali URI string.");
            }

            // The schema file is read while the attribute is being constructed, which happens each
            // time the attribute is retrieved through reflection.
            Uri absoluteUri;
            if (Uri.TryCreate(schemaUri, UriKind.Absolute, out absoluteUri))
            {
                using (WebClient client = new WebClient())
                {
                    SchemaContent = client.DownloadString(absoluteUri);
                }
            }
            else
            {
                SchemaContent = File.ReadAllText(schemaUri);
            }
        }

        /// <summary>
        /// Initialize a new instance of XmlSchemaReferenceAttribute class.
        /// </summary>
        /// <param name="resourceBaseName">Base name of a desired embedded resource.</param>
        /// <param name="containingType">The type which is contained embedded resource.</param>
        /// <param name="resourceName">Name of a desired embedded resource without extension.</param>
        public XmlSchemaReferenceAttribute(string resourceBaseName, Type containingType, string resourceName)
        {
            Assembly containingTypeAssembly = Assembly.GetAssembly(containingType);

            if (string.IsNullOrEmpty(resourceBaseName))
            {
                throw new InvalidOperationException("Invalid resource base name.");
            }

            if (string.IsNullOrEmpty(resourceName))
            {
                throw new InvalidOperationException("Invalid resource name.");
            }

            // The ResourceManager looks the resource up in containingType's assembly. GetString
            // returns null when the name is missing, leaving SchemaContent null.
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager(resourceBaseName, Assembly.GetAssembly(containingType));
            SchemaContent = rm.GetString(resourceName);
        }

        /// <summary>
        /// Gets a schema content.
        /// </summary>
        public string SchemaContent
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// XmlNamespaceAttribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class XmlNamespaceAttribute : Attribute
    {

        /// <summary>
        /// Create a new instance of XmlNamespaceAttribute class.
        /// </summary>
        /// <param name="nameSpace">Namespace.</param>
        public XmlNamespaceAttribute(string nameSpace)
        {

            if (nameSpace == null)
            {
                // The parameter name given in this exception is "prefix", even though the check is
                // on nameSpace.
                throw new ArgumentNullException("prefix");
            }

            if (nameSpace == "")
            {
                throw new InvalidOperationException("Invalid prefix.");
            }

            Namespace = nameSpace;
        }

        /// <summary>
        /// Create a new instance of XmlNamespaceAttribute class.
        /// </summary>
        /// <param name="nameSpace">Namespace.</param>
        /// <param name="prefix">Prefix.</param>
        public XmlNamespaceAttribute(string nameSpace, string prefix)
            : this(nameSpace)
        {
            if (prefix == null)
            {
                throw new ArgumentNullException("prefix");
            }

            if (prefix == "")
            {
                throw new InvalidOperationException("Invalid prefix.");
            }

            // With the one-argument constructor, Prefix stays null.
            Prefix = prefix;
        }

        /// <summary>
        /// Gets a namespace prefix.
        /// </summary>
        public string Prefix
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a namespace.
        /// </summary>
        public string Namespace
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// XmlSchemaInstanceNamespaceAttribute
    /// </summary>
    public class XmlSchemaInstanceNamespaceAttribute : XmlNamespaceAttribute
    {

        /// <summary>
        /// Create a new instance of XmlSchemaInstanceNamespaceAttribute class.
        /// </summary>
        public XmlSchemaInstanceNamespaceAttribute()
            : base("http://www.w3.org/2001/XMLSchema-instance", "xsi")
        {
        }
    }
}
