/*
 * Looks up localized strings stored as static properties of per-culture classes, resolved by
 * reflection from a namespace, a prefix and a culture name. The parameterless GetResource and
 * GetLanguages read these settings from the Resource attribute on their caller's class, found on
 * the call stack. The other overloads take them directly and funnel into the string-culture
 * overload. A missing culture class falls back to the one named with "fa"; a missing fallback
 * class or property raises an exception.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Solmevel
{
    public static class ResourceManager
    {
        /// <summary>
        /// NoInlining keeps this method a real frame, so frame 1 is its caller. When called from a
        /// static property getter, the name get_Title loses its first four characters and Title is
        /// looked up. The caller's declaring class must carry ResourceAttribute, or an exception is
        /// thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetResource()
        {
            System.Diagnostics.StackFrame sf = new System.Diagnostics.StackFrame(1);
            System.Reflection.MethodBase methodBase = sf.GetMethod();
            Type t = methodBase.DeclaringType;
            var attrs = t.GetCustomAttributes(typeof(ResourceAttribute), false);
            if (attrs.Length == 0)
                throw new Exception("Please apply 'Resource' attribute to the static class");
            return GetResource(methodBase.Name.Substring(4),
                               ((ResourceAttribute) attrs[0]).Prefix,
                               ((ResourceAttribute) attrs[0]).NameSpace);
        }

        /// <summary>
        /// Same caller lookup as GetResource, passing the attribute's NameSpace as the assembly
        /// name and Prefix as the prefix.
        /// </summary>
        public static System.Collections.Generic.KeyValuePair<string, string>[] GetLanguages()
        {
            System.Diagnostics.StackFrame sf = new System.Diagnostics.StackFrame(1);
            System.Reflection.MethodBase methodBase = sf.GetMethod();
            Type t = methodBase.DeclaringType;
            var attrs = t.GetCustomAttributes(typeof(ResourceAttribute), false);
            if (attrs.Length == 0)
                throw new Exception("Please apply 'Resource' attribute to the static class");
            return GetLanguages(((ResourceAttribute)attrs[0]).NameSpace,
                                 ((ResourceAttribute)attrs[0]).Prefix);
        }

        /// <summary>
        /// Picks the first loaded assembly whose full name contains assemblyName; First throws if
        /// none does. For each type whose full name contains "assemblyName.prefix" it returns a
        /// pair of that type's static CultureName and LanguageCaption values, so every such type
        /// must define both.
        /// </summary>
        public static System.Collections.Generic.KeyValuePair<string, string>[] GetLanguages(string assemblyName, string prefix)
        {
            var assm = AppDomain.CurrentDomain.GetAssemblies().First(n => n.FullName.Contains(assemblyName));
            return 
                assm.GetTypes()
                    .Where(n => n.FullName.Contains(assemblyName + "." + prefix))
                    .Select(
                      n =>
                      new System.Collections.Generic.KeyValuePair<string, string>(
                          n.GetProperty("CultureName").GetValue(null, null).ToString(),
                          n.GetProperty("LanguageCaption").GetValue(null, null).ToString()))
                    .ToArray();
        }

        /// <summary>
        /// Uses the current thread's UI culture.
        /// </summary>
        public static string GetResource(string name, string prefix, string nameSpace)
        {
            return GetResource(name, prefix, nameSpace, Thread.CurrentThread.CurrentUICulture);
        }

        
        /// <summary>
        /// Only the two-letter ISO language name is used, so en-US and en-GB both resolve to the
        /// "en" class.
        /// </summary>
        public static string GetResource(string name, string prefix, string nameSpace, CultureInfo culture)
        {
            return GetResource(name, prefix, nameSpace, culture.TwoLetterISOLanguageName);
        }

        /// <summary>
        /// Builds the assembly-qualified name "nameSpace.prefix+culturename, nameSpace", which
        /// requires the assembly to be named like the namespace. Example: nameSpace "Res", prefix
        /// "Text_" and culture "de" look up type Res.Text_de in assembly Res. If that is absent,
        /// Res.Text_fa is tried, and only if it is also absent is an exception thrown naming the
        /// first type.
        /// </summary>
        public static string GetResource(string name, string prefix, string nameSpace, string culturename)
        {
            Type t = Type.GetType(nameSpace + "." + prefix + culturename + ", " + nameSpace);
            if(t==null)
            {
                t = Type.GetType(nameSpace + "." + prefix + "fa, " + nameSpace);
                if(t==null)
                    throw new Exception("Type '" + 
                                        nameSpace + 
                                        "." + 
                                        prefix + 
                                        culturename + 
                                        "' not found.");
            }
            // The property must be static and may be public or not; a value that is not a string
            // yields null.
            System.Reflection.PropertyInfo pi = 
                t.GetProperty(name,
                              System.Reflection.BindingFlags.NonPublic | 
                              System.Reflection.BindingFlags.Static | 
                              System.Reflection.BindingFlags.Public);
            return pi.GetValue(null, null) as string;
        }
        

        /// <summary>
        /// Enum overloads use the member's name as the property name.
        /// </summary>
        public static string GetResource(Enum name, string prefix, string nameSpace)
        {
            return GetResource(name.ToString(), prefix, nameSpace);
        }

        
        public static string GetResource(Enum name, string prefix, string nameSpace, CultureInfo culture)
        {
            return GetResource(name.ToString(), prefix, nameSpace, culture);
        }

        public static string GetResource(Enum name, string prefix, string nameSpace, string culturename)
        {
            return GetResource(name.ToString(), prefix, nameSpace, culturename);
        }

    }

    /// <summary>
    /// Marks a resource-accessor class for the caller-based lookups, storing null arguments as
    /// empty strings. The lookups read it without inheritance, so it must sit on the declaring
    /// class itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class ResourceAttribute : Attribute
    {
        private readonly string prvPrefix;
        private readonly string prvNameSpace;

        public ResourceAttribute(string prefix, string nameSpace)
        {
            prvPrefix = prefix??"";
            prvNameSpace = nameSpace??"";
        }

        public string Prefix
        {
            get { return prvPrefix; }
        }

        public string NameSpace
        {
            get { return prvNameSpace; }
        }
    }
}
