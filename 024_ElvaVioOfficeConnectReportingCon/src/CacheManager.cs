using System;
using System.Collections.Concurrent;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Provides a cache for data which cannot be simply indexed by <see cref="Identity"/>. For example data
    /// which depends on two identifiers.
    /// </summary>
    /// <typeparam name="TKey">The key.</typeparam>
    /// <typeparam name="TValue">The cache value.</typeparam>
    internal class CacheManager<TKey, TValue>
        where TValue : class
    {
        /// <summary>
        /// The create cache.
        /// </summary>
        private readonly Func<TValue> createCache;

        /// <summary>
        /// The identity key <see cref="TValue"/> data cache.
        /// </summary>
        private readonly Lazy<ConcurrentDictionary<TKey, TValue>> cache = new Lazy<ConcurrentDictionary<TKey, TValue>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CacheManager{TKey,TValue}"/> class.
        /// </summary>
        /// <param name="createCache">The create cache.</param>
        public CacheManager(Func<TValue> createCache)
        {
            this.createCache = Throw.IfNull(createCache, nameof(createCache));
        }

        /// <summary>
        /// Gets the data cache.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// The <see cref="TValue"/> instance associated with the given key if it exists;
        /// otherwise null.
        /// </returns>
        public TValue GetCache(TKey key)
        {
            TValue dataCache;
            // Reads never create the dictionary; a missing key or an unused cache gives null.
            return !this.cache.IsValueCreated || this.cache.Value.IsEmpty ||
                !this.cache.Value.TryGetValue(key, out dataCache)
                    ? null
                    : dataCache;
        }

        /// <summary>
        /// Clears the data cache.
        /// </summary>
        /// <param name="key">The key.</param>
        public void ClearCache(TKey key)
        {
            if (!this.cache.IsValueCreated)
            {
                return;
            }

            TValue dataCache;
            // A removed value that is IDisposable is disposed here, so callers must not keep using
            // it after clearing.
            if (this.cache.Value.TryRemove(key, out dataCache))
            {
                (dataCache as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// Enables the caching.
        /// </summary>
        /// <param name="key">The key.</param>
        public void EnableCaching(TKey key)
        {
            this.EnableCaching(key, this.createCache());
        }

        /// <summary>
        /// Enables the caching with the provided cache instance.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="cache">The <see cref="TValue"/> instance to use as the cache.</param>
        public void EnableCaching(TKey key, TValue cache)
        {
            // The default key is rejected, so null for reference keys and zero for numeric keys
            // are never stored.
            if (Equals(key, default(TKey)))
            {
                throw new ArgumentException("Value can't be empty or default.", nameof(key));
            }

            Throw.IfNull(cache, nameof(cache));

            // An existing entry is replaced without disposing the old value, unlike ClearCache.
            this.cache.Value.AddOrUpdate(key, cache, (identity, dataCache) => cache);
        }
    }
}
