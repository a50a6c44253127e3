/*
 * Exposes any sequence of key/value pairs only as an enumerable. Each enumeration is handed to the
 * wrapped sequence, so later changes in that sequence show through.
 */
using System.Collections;
using System.Collections.Generic;

namespace ElvaVio.Common
{
    public class KeyValuePairEnumerable<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly IEnumerable<KeyValuePair<TKey, TValue>> enumerable;

        public KeyValuePairEnumerable(IEnumerable<KeyValuePair<TKey, TValue>> enumerable)
        {
            this.enumerable = enumerable;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return enumerable.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// One shared instance exists per closed generic type, backed by a zero-length array.
        /// </summary>
        public static readonly KeyValuePairEnumerable<TKey, TValue> Empty = new KeyValuePairEnumerable<TKey, TValue>(new KeyValuePair<TKey, TValue>[0]);
    }
}
