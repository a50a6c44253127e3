namespace ElvaVio.Common
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// One <see cref="AsyncLock"/> per key. A key's lock exists while some caller holds it through
    /// <see cref="ObtainLock"/>, and is dropped when the last of them calls <see cref="ReleaseLock"/>.
    /// </summary>
    /// <typeparam name="T">The type of the key.</typeparam>
    public sealed class KeyedAsyncLock<T>
    {
        private readonly Dictionary<T, LockEntry> locks = new Dictionary<T, LockEntry>();

        /// <summary>
        /// Gets the lock for <paramref name="key"/>; every call must be paired with a
        /// <see cref="ReleaseLock"/> for the same key.
        /// </summary>
        public AsyncLock ObtainLock(T key)
        {
            lock (this.locks)
            {
                if (!this.locks.TryGetValue(key, out LockEntry entry))
                {
                    entry = new LockEntry();
                    this.locks.Add(key, entry);
                }

                entry.ReferenceCount++;
                return entry.Lock;
            }
        }

        /// <summary>
        /// Gives back a lock taken with <see cref="ObtainLock"/>.
        /// </summary>
        public void ReleaseLock(T key)
        {
            lock (this.locks)
            {
                if (this.locks.TryGetValue(key, out LockEntry entry) && --entry.ReferenceCount == 0)
                {
                    this.locks.Remove(key);
                }
            }
        }

        /// <summary>
        /// Waits for the lock of <paramref name="key"/>; disposing the result unlocks it and gives
        /// it back.
        /// </summary>
        public async Task<IDisposable> LockAsync(T key)
        {
            AsyncLock asyncLock = this.ObtainLock(key);
            IDisposable releaser = await asyncLock.LockAsync().ConfigureAwait(false);
            return new KeyReleaser(this, key, releaser);
        }

        private sealed class LockEntry
        {
            public AsyncLock Lock { get; } = new AsyncLock();

            public int ReferenceCount { get; set; }
        }

        private sealed class KeyReleaser : IDisposable
        {
            private readonly KeyedAsyncLock<T> owner;
            private readonly T key;
            private readonly IDisposable releaser;

            public KeyReleaser(KeyedAsyncLock<T> owner, T key, IDisposable releaser)
            {
                this.owner = owner;
                this.key = key;
                this.releaser = releaser;
            }

            public void Dispose()
            {
                this.releaser.Dispose();
                this.owner.ReleaseLock(this.key);
            }
        }
    }
}
