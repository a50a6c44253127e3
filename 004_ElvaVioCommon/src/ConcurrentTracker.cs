/*
 * A registry keyed by TKey that wraps a ConcurrentDictionary, so several threads can add, remove,
 * look up and count tracked items.
 */
namespace ElvaVio.Common
{
    using System.Collections.Concurrent;

    public class ConcurrentTracker<TKey, TData>
    {
        private readonly ConcurrentDictionary<TKey, TData> dict = new ConcurrentDictionary<TKey, TData>();

        /// <summary>
        /// Returns false and keeps the existing data when the key is already tracked.
        /// </summary>
        public bool Track(TKey key, TData data) => this.dict.TryAdd(key, data);

        /// <summary>
        /// Returns false, with data set to its default, when the key was not tracked.
        /// </summary>
        public bool Untrack(TKey key, out TData data) => this.dict.TryRemove(key, out data);

        public bool Untrack(TKey key) => this.Untrack(key, out var _);

        public bool TryGetData(TKey key, out TData data) => this.dict.TryGetValue(key, out data);

        public bool IsTracked(TKey key) => this.dict.ContainsKey(key);

        public bool IsEmpty => this.dict.IsEmpty;

        public int Count => this.dict.Count;
    }
}
