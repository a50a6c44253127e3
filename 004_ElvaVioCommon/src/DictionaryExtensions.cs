using System;
using System.Collections.Generic;

namespace ElvaVio.Common
{
    /// <summary>
    /// Extensions for dictionaries.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Sets every pair of <paramref name="items"/>; a key already there takes the new value.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            Throw.IfNull(dictionary, nameof(dictionary));
            Throw.IfNull(items, nameof(items));

            foreach (KeyValuePair<TKey, TValue> item in items)
            {
                dictionary[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Returns the value stored under <paramref name="key"/>; when there is none, creates it
        /// with <paramref name="valueFactory"/> and stores it first.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> valueFactory)
        {
            Throw.IfNull(dictionary, nameof(dictionary));
            Throw.IfNull(valueFactory, nameof(valueFactory));

            if (!dictionary.TryGetValue(key, out TValue value))
            {
                value = valueFactory(key);
                dictionary.Add(key, value);
            }

            return value;
        }
    }
}
