using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// An immutable set that equals every other set holding the same items, so that it can serve as
    /// a dictionary key.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public sealed class EquatableSet<T> : IReadOnlyCollection<T>, IEquatable<EquatableSet<T>>
    {
        private readonly HashSet<T> items;
        private readonly int hashCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="EquatableSet{T}"/> class.
        /// </summary>
        /// <param name="items">The items; duplicates are kept once.</param>
        public EquatableSet(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            this.items = new HashSet<T>(items);

            // Order-independent, like the equality.
            this.hashCode = this.items.Aggregate(this.items.Count, (hash, item) => hash ^ (item?.GetHashCode() ?? 0));
        }

        /// <inheritdoc />
        public int Count => this.items.Count;

        /// <inheritdoc />
        public bool Equals(EquatableSet<T> other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other != null && this.hashCode == other.hashCode && this.items.SetEquals(other.items);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return this.Equals(obj as EquatableSet<T>);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.hashCode;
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
