namespace Solmevel
{
    /// <summary>
    /// Defines the manner in which a graph document will be serialized.
    /// <see cref="http://www.w3.org/TR/owl-ref/#description"/> & <see cref="http://www.w3.org/TR/rdf-primer/"/>
    /// </summary>
    public enum SerializationType
    {
        /// <summary>
        /// OWL
        /// TBox
        /// No Blank nodes.
        /// </summary>
        Text,

        /// <summary>
        /// RDF.
        /// Enables Blank nodes.
        /// Support mixture of multiple terminology sets.
        /// ABox
        /// </summary>
        Binary,

        /// <summary>
        /// Serialized Bytes.
        /// Not readable.
        /// </summary>
        Encrypted,

        /// <summary>
        /// XML elements, one for each setting; collections and entities as nested elements.
        /// </summary>
        Xml,

        /// <summary>
        /// JSON object, one member for each setting.
        /// </summary>
        JsonType,

        /// <summary>
        /// XML in which values that are text are written as attributes, and collections and
        /// entities as nested elements.
        /// </summary>
        Attribute
    }
}
