/*
 * Keeps items in memory under a key that each subclass derives from the item itself. Registering
 * computes the key and stores the item only if that key is new, and lookups go by the same key.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public abstract class DictionaryItemRegistry<TId, TItem> : IItemRegistry<TId, TItem>
        where TId : IEquatable<TId>
    {
        private readonly Dictionary<TId, TItem> itemDict;

        protected DictionaryItemRegistry()
        {
            this.itemDict = new Dictionary<TId, TItem>();
        }

        protected abstract TId GetKeyForItem(TItem item);

        public bool RegisterItem(TItem item, out TId id)
        {
            id = this.GetKeyForItem(item);

            // On a duplicate key this returns false and keeps the first item, but id is still set
            // to the computed key.
            return this.itemDict.TryAdd(id, item);
        }

        public bool GetItem(TId id, out TItem item)
        {
            return this.itemDict.TryGetValue(id, out item);
        }

        public void Clear()
        {
            this.itemDict.Clear();
        }
    }
}
