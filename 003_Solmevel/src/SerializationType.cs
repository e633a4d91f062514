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
        Encrypted
    }
}
