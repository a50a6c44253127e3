/*
 * Async mutual exclusion over a SemaphoreSlim with a count of 1. LockAsync completes once the
 * semaphore is taken and hands back a shared releaser whose Dispose releases it, so a using block
 * around the awaited result holds the lock.
 */
namespace ElvaVio.Common
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public sealed class AsyncLock
    {
        private readonly Task<IDisposable> releaser;
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public AsyncLock() => this.releaser = Task.FromResult((IDisposable)new LockReleaser(this));

        public Task<IDisposable> LockAsync()
        {
            // A synchronous acquisition returns the cached completed task without allocating.
            // Otherwise a continuation yields the same releaser once the wait ends.
            Task wait = this.semaphore.WaitAsync();

            return wait.IsCompleted
                ? this.releaser
                : wait.ContinueWith((_, state) => (IDisposable)state!, this.releaser.Result, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        private sealed class LockReleaser : IDisposable
        {
            private readonly AsyncLock lockToRelease;

            internal LockReleaser(AsyncLock lockToRelease) => this.lockToRelease = lockToRelease;

            public void Dispose() => this.lockToRelease.semaphore.Release();
        }
    }
}
