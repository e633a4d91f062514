using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Solmevel
{
    /// <summary>
    /// Conversion and sequence helpers shared by the settings, the entities and the address types.
    /// </summary>
    public static class Extention
    {
        /// <summary>
        /// Converts a stored or default value to the given type: null and DBNull give null or the
        /// type's default, Nullable goes through its underlying type, enums are read by name,
        /// text through the type's converter (TimeSpan "8:00", bool "True", IPv4, Time) and
        /// numbers between their types.
        /// </summary>
        public static object ChangeTypeTo(this object value, Type type, IFormatProvider provider = null)
        {
            if (value == null || value is DBNull)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            var culture = provider as CultureInfo ?? CultureInfo.InvariantCulture;
            var text = value as string;
            if (target.IsEnum)
            {
                return text != null ? Enum.Parse(target, text, true) : Enum.ToObject(target, value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target) && (text == null || target.IsPrimitive || target == typeof(decimal)))
            {
                return Convert.ChangeType(value, target, culture);
            }
            var converter = TypeDescriptor.GetConverter(target);
            if (converter.CanConvertFrom(value.GetType()))
            {
                return converter.ConvertFrom(null, culture, value);
            }
            converter = TypeDescriptor.GetConverter(value);
            if (converter.CanConvertTo(target))
            {
                return converter.ConvertTo(null, culture, value, target);
            }
            return Convert.ChangeType(value, target, culture);
        }

        public static T ChangeType<T>(this object value, IFormatProvider provider)
        {
            return (T)ChangeTypeTo(value, typeof(T), provider);
        }

        /// <summary>
        /// Index of the first element equal to item, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, T item)
        {
            int index = 0;
            foreach (var n in source)
            {
                if (EqualityComparer<T>.Default.Equals(n, item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Groups runs of consecutive items with equal keys; two runs of the same key are two
        /// groups.
        /// </summary>
        public static IEnumerable<IGroupOrder<K, T>> GroupByOrder<T, K>(this IEnumerable<T> source, Func<T, K> keySelector)
        {
            GroupOrder<K, T> group = null;
            int index = 0;
            foreach (var item in source)
            {
                var key = keySelector(item);
                if (group == null || !EqualityComparer<K>.Default.Equals(group.Key, key))
                {
                    if (group != null)
                    {
                        yield return group;
                    }
                    group = new GroupOrder<K, T>(key, index);
                }
                group.Items.Add(item);
                index++;
            }
            if (group != null)
            {
                yield return group;
            }
        }

        /// <summary>
        /// Runs of equal consecutive items with their start and length.
        /// </summary>
        public static IEnumerable<ICountGroup<T>> GetCountGroups<T>(this IEnumerable<T> source)
        {
            return source.GroupByOrder(n => n).Select(n => (ICountGroup<T>)new CountGroup<T>(n.Key, n.Start, n.Count()));
        }

        private class GroupOrder<K, T> : IGroupOrder<K, T>
        {
            public GroupOrder(K key, int start)
            {
                Key = key;
                Start = start;
                Items = new List<T>();
            }

            public K Key { get; private set; }

            public int Start { get; private set; }

            public List<T> Items { get; private set; }

            public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }

            IEnumerator IEnumerable.GetEnumerator() { return Items.GetEnumerator(); }
        }

        private class CountGroup<T> : ICountGroup<T>
        {
            public CountGroup(T key, int start, int count)
            {
                Key = key;
                Start = start;
                Count = count;
            }

            public T Key { get; private set; }

            public int Start { get; private set; }

            public int Count { get; private set; }
        }
    }
}
