using System;
using System.Collections;
using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A collection that keeps the order in which items were added and holds each item once;
    /// adding an item that is already held changes nothing.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public sealed class DistinctCollection<T> : IReadOnlyCollection<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly HashSet<T> lookup = new HashSet<T>();

        /// <inheritdoc />
        public int Count => this.items.Count;

        /// <summary>
        /// Adds an item unless it is already held.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><see langword="true"/> if the item was added.</returns>
        public bool Add(T item)
        {
            if (!this.lookup.Add(item))
            {
                return false;
            }

            this.items.Add(item);
            return true;
        }

        /// <summary>
        /// Removes all items.
        /// </summary>
        public void Clear()
        {
            this.items.Clear();
            this.lookup.Clear();
        }

        /// <summary>
        /// Removes an item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><see langword="true"/> if the item was held.</returns>
        public bool Remove(T item)
        {
            if (!this.lookup.Remove(item))
            {
                return false;
            }

            this.items.Remove(item);
            return true;
        }

        /// <summary>
        /// Removes every item that matches the predicate.
        /// </summary>
        /// <param name="match">The predicate.</param>
        /// <returns>The number of removed items.</returns>
        public int RemoveAll(Predicate<T> match)
        {
            this.lookup.RemoveWhere(match);
            return this.items.RemoveAll(match);
        }

        /// <summary>
        /// Returns a value indicating whether an item is held.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><see langword="true"/> if the item is held.</returns>
        public bool Contains(T item)
        {
            return this.lookup.Contains(item);
        }

        /// <summary>
        /// Returns a value indicating whether both collections hold the same items, in any order.
        /// </summary>
        /// <param name="other">The other collection.</param>
        /// <returns><see langword="true"/> if the items are the same.</returns>
        public bool SetEquals(DistinctCollection<T> other)
        {
            return other != null && this.lookup.SetEquals(other.lookup);
        }

        /// <inheritdoc />
        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
