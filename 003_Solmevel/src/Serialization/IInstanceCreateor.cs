namespace Solmevel.Serialization
{
    using System;

    /// <summary>
    /// Provides an already instanced, in-memory, object-member.
    /// </summary>
    public interface IInstanceCreateor
    {
        /// <summary>
        /// Returns an object of the given type for the serializer to fill.
        /// </summary>
        object CreateInstance(Type type);
    }
}
