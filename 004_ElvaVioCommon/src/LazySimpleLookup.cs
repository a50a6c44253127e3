/*
 * Adds a one-entry cache on top of SimpleLookup. GetValue remembers the last key it found,
 * together with its value, and repeat reads of that key skip the base lookup. Every write path
 * keeps the cache in step: the setter refreshes it, while Remove and Clear drop it.
 */
using System;
using System.Collections.Generic;

namespace ElvaVio.Common
{
    public partial class LazySimpleLookup<TKey, TValue> : SimpleLookup<TKey, TValue>
    {
        private KeyValuePair<TKey, TValue>? cachedItem;

        public override TValue this[TKey key]
        {
            get { return this.GetValue(key); }
            set
            {
                base[key] = value;

                // Only a key that is already cached gets refreshed. For example, after "a" is read
                // as 1, setting "a" to 2 makes the next read return 2 straight from the cache.
                if (this.MatchesCachedItem(key))
                {
                    this.cachedItem = new KeyValuePair<TKey, TValue>(key, value);
                }
            }
        }

        public TValue GetValue(TKey key)
        {
            return this.GetValue(key, false);
        }

        public TValue GetValue(TKey key, bool forceGet)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            // forceGet skips the cache and reads again through TryGetItem, refreshing the cache
            // when the key is found.
            if (!forceGet && this.MatchesCachedItem(key))
            {
                return this.cachedItem.Value.Value;
            }

            TValue value;

            // A miss leaves the cache unchanged and returns whatever TryGetItem put in value.
            if (!this.TryGetItem(key, out value))
            {
                return value;
            }

            this.cachedItem = new KeyValuePair<TKey, TValue>(key, value);

            return value;
        }

        public override void Add(TKey key, TValue value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            base.Add(key, value);
        }

        public override bool Remove(TKey key)
        {
            bool removed = base.Remove(key);

            if (!removed)
            {
                return false;
            }

            if (this.MatchesCachedItem(key))
            {
                this.InvalidateCache();
            }

            return true;
        }

        public override void Clear()
        {
            base.Clear();

            this.InvalidateCache();
        }

        private void InvalidateCache()
        {
            this.cachedItem = null;
        }

        private bool MatchesCachedItem(TKey key)
        {
            return this.cachedItem.HasValue && EqualityComparer<TKey>.Default.Equals(this.cachedItem.Value.Key, key);
        }
    }
}
