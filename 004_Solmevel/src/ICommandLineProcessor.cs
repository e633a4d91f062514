/*
 * Defines the contract for pluggable command-line processors and the event through which a
 * processor asks its host for extra values.
 */
using System;
using System.Text;

namespace Solmevel
{
    public interface ICommandLineProcessor
    {
        event RequireValuesEventHandler RequireValues;
        string[] QualifiedCommands { get; }
        bool IsAdminRequired { get; }
        string HelpString { get; }
        int Process(string arg, StringBuilder output, int errorBaseCode);
    }

    public class RequireValuesEventArgs : EventArgs
    {
        public RequireValuesEventArgs(Type[] requiredTypes)
        {
            this.RequiredTypes = requiredTypes;
            // The arrays are parallel: the handler fills slot i with a value of RequiredTypes[i].
            this.RequiredValues = new object[requiredTypes.Length];
        }

        public object[] RequiredValues { get; private set; }
        public Type[] RequiredTypes { get; private set; }
    }

    public delegate void RequireValuesEventHandler(ICommandLineProcessor sender, RequireValuesEventArgs arg);
}
