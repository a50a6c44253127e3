using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A dictionary that holds at most a given number of entries; adding beyond that drops the
    /// oldest entry.
    /// </summary>
    /// <typeparam name="TKey">The key type.</typeparam>
    /// <typeparam name="TValue">The value type.</typeparam>
    public sealed class LimitedCapacityDictionary<TKey, TValue>
    {
        private readonly object syncRoot = new object();
        private readonly Dictionary<TKey, TValue> entries = new Dictionary<TKey, TValue>();
        private readonly Queue<TKey> order = new Queue<TKey>();
        private readonly int capacity;

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedCapacityDictionary{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="capacity">The largest number of entries held.</param>
        public LimitedCapacityDictionary(int capacity)
        {
            this.capacity = capacity;
        }

        /// <summary>
        /// Adds or replaces an entry, dropping the oldest entry when the capacity is reached.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Add(TKey key, TValue value)
        {
            lock (this.syncRoot)
            {
                if (!this.entries.ContainsKey(key))
                {
                    if (this.order.Count >= this.capacity)
                    {
                        this.entries.Remove(this.order.Dequeue());
                    }

                    this.order.Enqueue(key);
                }

                this.entries[key] = value;
            }
        }

        /// <summary>
        /// Gets the value of an entry.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value, if found.</param>
        /// <returns><see langword="true"/> if the entry was found.</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (this.syncRoot)
            {
                return this.entries.TryGetValue(key, out value);
            }
        }
    }
}
