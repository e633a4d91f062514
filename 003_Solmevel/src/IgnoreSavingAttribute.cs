/*
 * Marks a property to leave out when saving; it carries no data.
 */
using System;

namespace Solmevel
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class IgnoreSavingAttribute : Attribute { }
}
