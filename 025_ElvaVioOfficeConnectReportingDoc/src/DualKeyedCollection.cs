using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// An ordered collection whose items are looked up by two keys: the first one through the
    /// base <see cref="KeyedCollection{TKey, TItem}"/>, the second one through
    /// <see cref="SecondKeyDictionary"/>. Both keys must be unique.
    /// </summary>
    /// <typeparam name="K">The type of the first key.</typeparam>
    /// <typeparam name="SK">The type of the second key.</typeparam>
    /// <typeparam name="I">The type of the items.</typeparam>
    internal abstract class DualKeyedCollection<K, SK, I> : KeyedCollection<K, I>
    {
        private readonly Dictionary<SK, I> secondKeyDictionary = new Dictionary<SK, I>();

        /// <summary>
        /// Gets the lookup of the items by their second key.
        /// </summary>
        protected IDictionary<SK, I> SecondKeyDictionary => this.secondKeyDictionary;

        /// <summary>
        /// Extracts the second key of an item.
        /// </summary>
        protected abstract SK GetSecondKeyForItem(I item);

        protected override void InsertItem(int index, I item)
        {
            // The second key is checked first, so a duplicate leaves both lookups unchanged.
            SK secondKey = this.GetSecondKeyForItem(item);
            if (this.secondKeyDictionary.ContainsKey(secondKey))
            {
                throw new System.ArgumentException("An item with the same second key has already been added.", nameof(item));
            }

            base.InsertItem(index, item);
            this.secondKeyDictionary.Add(secondKey, item);
        }

        protected override void SetItem(int index, I item)
        {
            this.secondKeyDictionary.Remove(this.GetSecondKeyForItem(this.Items[index]));
            base.SetItem(index, item);
            this.secondKeyDictionary[this.GetSecondKeyForItem(item)] = item;
        }

        protected override void RemoveItem(int index)
        {
            this.secondKeyDictionary.Remove(this.GetSecondKeyForItem(this.Items[index]));
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            this.secondKeyDictionary.Clear();
            base.ClearItems();
        }
    }
}
