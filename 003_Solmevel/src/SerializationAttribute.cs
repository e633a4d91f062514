/*
 * Records which serialization type a class uses; the value is fixed at construction and exposed
 * read-only through SerializationType.
 */
using System;

namespace Solmevel
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class SerializationAttribute : Attribute
    {
        private readonly SerializationType prvSerializationType;

        public SerializationAttribute(SerializationType serializationType)
        {
            prvSerializationType = serializationType;
        }

        public SerializationType SerializationType
        {
            get { return prvSerializationType; }
        }
    }
}
