/*
 * Supplies a property's default in one of three modes, and which constructor filled which fields
 * decides the mode: a plain value converted to the property type, an instance built through a
 * constructor matched to argument types, or an empty instance from a parameterless constructor
 * that is then filled from string items. Prepare must run with the property type before GetValue,
 * since it converts the value and finds the constructor that GetValue invokes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Solmevel
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class DefaultAttribute : Attribute
    {
        private object prvDefaultValue;
        private Type[] prvParameterTypes;
        private object[] prvParameterValues;
        /// <summary>
        /// Set only by Prepare.
        /// </summary>
        private ConstructorInfo prvContructor;
        /// <summary>
        /// For dictionaries the items are read as alternating key and value.
        /// </summary>
        private string[] prvCollectionItems;
        public DefaultAttribute(object defaultValue)
        {
            prvDefaultValue = defaultValue;
        }
        public DefaultAttribute(string[] collectionItems)
        {
            prvCollectionItems = collectionItems;
        }
        public DefaultAttribute(string item1, string item2, params string[] moreItems)
        {
            prvCollectionItems = new[] { item1, item2 }.Concat(moreItems).ToArray();
        }
        public DefaultAttribute(params object[] contructorParameterValues)
        {
            prvParameterValues = contructorParameterValues;
        }
        /// <summary>
        /// Explicit types choose a constructor when a value is null or when its runtime type
        /// differs from the declared parameter type.
        /// </summary>
        public DefaultAttribute(Type[] contructorParameterTypes, object[] contructorParameterValues)
        {
            this.prvParameterTypes = contructorParameterTypes;
            this.prvParameterValues = contructorParameterValues;
        }
        internal void Prepare(Type type)
        {
            // Only plain-value mode converts a value; the other modes just resolve a constructor.
            if (prvParameterValues == null && prvCollectionItems == null)
                prvDefaultValue = Extention.ChangeTypeTo(prvDefaultValue, type);
            else
            {
                if (prvCollectionItems != null)
                {
                    // The parameterless constructor is invoked with an empty argument array.
                    prvParameterValues = new object[0];
                    prvContructor = type.GetConstructor(
                                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
                                null, Type.EmptyTypes, null);
                }
                else
                {
                    if (prvParameterTypes == null)
                    {
                        // Types come from runtime values, e.g. (5, "x") gives {Int32, String}; a
                        // null value has no type to infer.
                        if (prvParameterValues.Any(n => n == null))
                            throw new InvalidOperationException("Can not determine parameter Type");
                        prvParameterTypes = prvParameterValues.Select(n => n.GetType()).ToArray();
                    }
                    prvContructor = type.GetConstructor(
                        BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
                        null, prvParameterTypes, null);
                }
            }
        }
        public object GetValue()
        {
            if (prvParameterValues == null && prvCollectionItems == null)
                return prvDefaultValue;
            else
            {
                // Each call constructs a new instance.
                object result = prvContructor.Invoke(prvParameterValues);
                Type resultType = result.GetType();
                Type[] interfaces = resultType.GetInterfaces();
                // Dictionaries are tested first because they also implement ICollection of
                // KeyValuePair, which the collection branch would otherwise match. Types with
                // neither interface are returned without the items.
                if (prvCollectionItems != null && interfaces.Length > 0)
                    if (interfaces.Any(n => n.IsGenericType && n.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
                    {
                        Type genericType =
                            interfaces.First(n => n.IsGenericType && n.GetGenericTypeDefinition() == typeof(IDictionary<,>));
                        Type[] genericParameters = genericType.GetGenericArguments();
                        // Add is found by the key and value types, and each string is converted to
                        // its type before the call.
                        MethodInfo method = resultType.GetMethod("Add",
                            BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
                            null, genericParameters, null);
                        bool isOdd = false;
                        string odd = null;
                        // With items {"a", "1", "b", "2"} this calls Add("a", "1") then Add("b",
                        // "2") after conversion; a last unpaired item is never added.
                        foreach (var empty in prvCollectionItems)
                        {
                            if (isOdd)
                                method.Invoke(result, new object[]{
                                    Extention.ChangeTypeTo(odd,genericParameters[0]),
                                    Extention.ChangeTypeTo(empty,genericParameters[1])
                                });
                            else
                                odd = empty;
                            isOdd = !isOdd;
                        }
                    }
                    else
                        if (interfaces.Any(n => n.IsGenericType && n.GetGenericTypeDefinition() == typeof(ICollection<>)))
                        {
                            Type genericType =
                                interfaces.First(n => n.IsGenericType && n.GetGenericTypeDefinition() == typeof(ICollection<>));
                            Type[] genericParameters = genericType.GetGenericArguments();
                            MethodInfo method = resultType.GetMethod("Add",
                                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
                                null, genericParameters, null);
                            // Each item is converted to the element type and added in order.
                            foreach (var empty in prvCollectionItems)
                                method.Invoke(result, new object[]{
                                    Extention.ChangeTypeTo(empty,genericParameters[0])
                                });
                        }
                return result;
            }
        }

    }
}
