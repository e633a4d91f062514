/*
 * Marks a method with a command-line processor. The constructor creates the processor at once
 * through its public parameterless constructor, so each attribute carries its own processor
 * instance, its sort order and its error base code.
 */
using System;

namespace Solmevel
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
    public sealed class CommandLineAttribute : Attribute
    {
        public CommandLineAttribute(int order, Type processor, int errorBaseCode)
        {
            Order = order;
            ErrorBaseCode = errorBaseCode;
            var Constructor = processor.GetConstructor(Type.EmptyTypes);
            ProcessorInstance = (ICommandLineProcessor)Constructor.Invoke(null);
        }

        public int Order { get; private set; }
        public int ErrorBaseCode { get; private set; }
        public ICommandLineProcessor ProcessorInstance { get; private set; }
    }
}
