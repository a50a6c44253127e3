namespace System.Collections.Generic
{
    /// <summary>
    /// Dictionary methods that .NET Framework does not have; defined here so the calls compile on
    /// it and behave as documented for newer frameworks.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the value when the key is not there yet; returns false, changing nothing, when it is.
        /// </summary>
        public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (dictionary.ContainsKey(key))
            {
                return false;
            }

            dictionary.Add(key, value);
            return true;
        }

        /// <summary>
        /// Removes the key and hands back the value it had; returns false when the key is not there.
        /// </summary>
        public static bool Remove<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, out TValue value)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (dictionary.TryGetValue(key, out value))
            {
                dictionary.Remove(key);
                return true;
            }

            value = default(TValue);
            return false;
        }
    }
}
