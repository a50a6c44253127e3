using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElvaVio.Common
{
    /// <summary>
    /// A <see cref="KeyedCollection{TKey, TItem}"/> whose items can also be found by a second key.
    /// Both keys must be unique within the collection.
    /// </summary>
    /// <typeparam name="TKey1">The type of the first key.</typeparam>
    /// <typeparam name="TKey2">The type of the second key.</typeparam>
    /// <typeparam name="TItem">The type of the items.</typeparam>
    [Serializable]
    public abstract class DualKeyedCollection<TKey1, TKey2, TItem> : KeyedCollection<TKey1, TItem>
    {
        private readonly IEqualityComparer<TKey2> secondKeyComparer;

        protected DualKeyedCollection()
            : this(null, null)
        {
        }

        /// <summary>
        /// A null comparer stands for the default comparer of that key's type.
        /// </summary>
        protected DualKeyedCollection(IEqualityComparer<TKey1> comparer, IEqualityComparer<TKey2> secondKeyComparer)
            : base(comparer)
        {
            this.secondKeyComparer = secondKeyComparer ?? EqualityComparer<TKey2>.Default;
            this.SecondKeyDictionary = new Dictionary<TKey2, TItem>(this.secondKeyComparer);
        }

        /// <summary>
        /// The items by their second key.
        /// </summary>
        protected IDictionary<TKey2, TItem> SecondKeyDictionary { get; }

        /// <summary>
        /// Extracts the second key from the specified element.
        /// </summary>
        protected abstract TKey2 GetSecondKeyForItem(TItem item);

        protected override void InsertItem(int index, TItem item)
        {
            TKey2 secondKey = this.GetSecondKeyForItem(item);
            if (this.SecondKeyDictionary.ContainsKey(secondKey))
            {
                throw new ArgumentException("An item with the same second key has already been added.", nameof(item));
            }

            base.InsertItem(index, item);
            this.SecondKeyDictionary.Add(secondKey, item);
        }

        protected override void SetItem(int index, TItem item)
        {
            TKey2 oldSecondKey = this.GetSecondKeyForItem(this.Items[index]);
            TKey2 secondKey = this.GetSecondKeyForItem(item);
            if (!this.secondKeyComparer.Equals(oldSecondKey, secondKey) && this.SecondKeyDictionary.ContainsKey(secondKey))
            {
                throw new ArgumentException("An item with the same second key has already been added.", nameof(item));
            }

            base.SetItem(index, item);
            this.SecondKeyDictionary.Remove(oldSecondKey);
            this.SecondKeyDictionary.Add(secondKey, item);
        }

        protected override void RemoveItem(int index)
        {
            TKey2 secondKey = this.GetSecondKeyForItem(this.Items[index]);
            base.RemoveItem(index);
            this.SecondKeyDictionary.Remove(secondKey);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            this.SecondKeyDictionary.Clear();
        }
    }
}
