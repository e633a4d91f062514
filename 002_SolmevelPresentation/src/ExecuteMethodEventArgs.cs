/*
 * Declares the class attributes that PresentationEntity reads by reflection, and the event
 * argument types its command routing raises.
 */
using System;
using System.Linq;

namespace Solmevel.Presentation
{
    /// <summary>
    /// Names a property whose value, or each item of the collection held in it, the entity listens
    /// to; derived classes inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class MonitorSubItemPropertyChangeAttribute : Attribute
    {
        public MonitorSubItemPropertyChangeAttribute(string collectionPropertyName)
        {
            CollectionPropertyName = collectionPropertyName;
        }

        public string CollectionPropertyName { get; }
    }


    /// <summary>
    /// Not inherited, so reflection on a subclass finds only its own declarations. Declaring Total
    /// as depending on Price and Qty makes a change to either one notify Total.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public string PropertyName { get; private set; }
        public string[] DependsOn { get; private set; }
        public DependencyAttribute(string property, params string[] dependsOn)
        {
            // Rejects an empty property name, a missing or empty dependency list, and any empty
            // entry in it.
            if (string.IsNullOrEmpty(property) || dependsOn == null || dependsOn.Length == 0 || dependsOn.Any(n => string.IsNullOrEmpty(n)))
            {
                throw new ArgumentException("Some arguments is null or empty");
            }
            PropertyName = property;
            DependsOn = dependsOn;
        }
    }


    public class ExecuteMethodEventArgs : EventArgs
    {
        public ExecuteMethodEventArgs(string methodName, ICommandInvoker source)
        {
            MethodName = methodName;
            Source = source;
        }

        public ICommandInvoker Source { get; private set; }
        public string MethodName { get; private set; }
    }

    public class ExecuteCommandEventArgs : EventArgs
    {
        public ExecuteCommandEventArgs(object parameters)
        {
            Parameters = parameters;
        }

        public object Parameters { get; private set; }
    }
}
