using System;
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// A registry that allows resolution in both directions: from id to item and from item to id. It is a dead simple implementation
    /// that does not worry about efficiency.
    /// </summary>
    public abstract class BidirectionalRegistry<TId, TItem>
        where TId: IEquatable<TId>
        where TItem: IEquatable<TItem>
    {
        private readonly Dictionary<TId, TItem> toItemDict;

        private readonly Dictionary<TItem, TId> fromItemDict;

        protected BidirectionalRegistry()
        {
            this.toItemDict = new Dictionary<TId, TItem>();
            this.fromItemDict = new Dictionary<TItem, TId>();
        }

        /// <summary>
        /// Must return an id not already used; a duplicate id makes the Add below throw and leaves
        /// the maps out of step.
        /// </summary>
        protected abstract TId GenerateKeyForItem(TItem item);

        /// <summary>
        /// Registers an item getting its id. This is idempotent i.e. if the same item is register multiple
        /// times it will return the same id without registering it again (overwriting or causing an error).
        /// </summary>
        /// <param name="item">The item to registry</param>
        /// <param name="id">The id output for the corresponding item</param>
        /// <returns>True if item is valid and is registered (idempotent), otherwise false</returns>
        public bool RegisterItem(TItem item, out TId id)
        {
            // Idempotent
            if (this.fromItemDict.TryGetValue(item, out id))
            {
                // RegisterItem never returns false, so RegisterItems yields an id for every item.
                return true;
            }

            id = this.GenerateKeyForItem(item);

            // Both maps are written together so each id maps to exactly one item and back.
            this.toItemDict.Add(id, item);
            this.fromItemDict.Add(item, id);

            return true;
        }

        public bool GetItem(TId id, out TItem item)
        {
            return this.toItemDict.TryGetValue(id, out item);
        }

        public bool GetId(TItem item, out TId id)
        {
            return this.fromItemDict.TryGetValue(item, out id);
        }

        public void Clear()
        {
            this.toItemDict.Clear();
            this.fromItemDict.Clear();
        }

        /// <summary>
        /// Register an enumeration of items, generating new ids for previously unregistered items and returning
        /// the existing ids for items already registered.
        /// </summary>
        /// <param name="items">The items to register</param>
        /// <returns>Enumeration of all item ids in the same order as items</returns>
        public IEnumerable<TId> RegisterItems(IEnumerable<TItem> items)
        {
            Throw.IfNull(items, nameof(items));

            foreach (var item in items)
            {
                if (this.RegisterItem(item, out var id))
                {
                    yield return id;
                }
            }
        }

        /// <summary>
        /// Get items based on an enumeration of ids. Ids that are not registered are skipped.
        /// </summary>
        /// <param name="ids">The enumeration of ids to resolve</param>
        /// <returns>The enumeration of resolved item</returns>
        public IEnumerable<TItem> GetItems(IEnumerable<TId> ids)
        {
            Throw.IfNull(ids, nameof(ids));

            foreach (var id in ids)
            {
                if (this.GetItem(id, out var item))
                {
                    yield return item;
                }
            }
        }
    }
}
