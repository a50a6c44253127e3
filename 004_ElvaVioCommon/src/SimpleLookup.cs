using System;
using System.Collections.Generic;

namespace ElvaVio.Common
{
    /// <summary>
    /// A key-to-value lookup whose indexer gives the default value for a key it does not hold,
    /// instead of throwing.
    /// </summary>
    public class SimpleLookup<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

        /// <summary>
        /// Gets the value stored under <paramref name="key"/>, or the default value when there is
        /// none; setting adds or replaces it.
        /// </summary>
        public virtual TValue this[TKey key]
        {
            get
            {
                this.TryGetItem(key, out TValue value);
                return value;
            }
            set
            {
                this.items[key] = value;
            }
        }

        public ICollection<TKey> Keys => this.items.Keys;

        public ICollection<TValue> Values => this.items.Values;

        /// <summary>
        /// Adds a value; throws <see cref="ArgumentException"/> if the key is already there.
        /// </summary>
        public virtual void Add(TKey key, TValue value)
        {
            this.items.Add(key, value);
        }

        public virtual bool Remove(TKey key)
        {
            return this.items.Remove(key);
        }

        public virtual void Clear()
        {
            this.items.Clear();
        }

        public bool TryGetItem(TKey key, out TValue value)
        {
            return this.items.TryGetValue(key, out value);
        }
    }
}
