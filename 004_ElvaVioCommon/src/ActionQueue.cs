#nullable enable

using System;
using System.Collections.Concurrent;
using System.Threading;

namespace ElvaVio.Common
{
    /// <summary>
    /// Encapsulates an ordered collection of actions.
    /// </summary>
    public class ActionQueue : IDisposable
    {
        /// <summary>
        /// Null when built with the parameterless constructor; exceptions from actions then leave
        /// the worker thread uncaught.
        /// </summary>
        private readonly IActionQueueExceptionHandler? exceptionHandler;

        private readonly object jobsSync = new object();

        private CancellationTokenSource? tokenSource;
        private BlockingCollection<Action>? jobs;
        private ManualResetEvent? queuePauseEvent;

        private bool isProcessing;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionQueue"/> class.
        /// </summary>
        public ActionQueue()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionQueue"/> class with the specified exception handler.
        /// </summary>
        /// <param name="exceptionHandler">The exception handler.</param>
        public ActionQueue(IActionQueueExceptionHandler exceptionHandler)
        {
            // A handler is required here; callers that want none use the parameterless
            // constructor.
            this.exceptionHandler = exceptionHandler ?? throw new ArgumentNullException(nameof(exceptionHandler));
        }

        /// <summary>
        /// Gets a value indicating whether this instance is paused.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is paused; otherwise, <c>false</c>.
        /// </value>
        public bool IsPaused
        {
            get;
            private set;
        }

        /// <summary>
        /// Enqueues the specified action.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>
        ///   <c>true</c> if the action was successfully queued; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        public bool Enqueue(Action action)
        {
            if (action != null)
            {
                // Works before Start; after Stop this replaces the completed collection, and
                // actions still queued in the old one are dropped.
                var jobs = GetOrCreateJobs();
                return jobs.TryAdd(action);
            }

            throw new ArgumentNullException(nameof(action));
        }

        /// <summary>
        /// Starts processing queued actions.
        /// </summary>
        /// <returns>
        /// True if the queue was successfully started or resumed; otherwise, false.
        /// </returns>
        public bool Start()
        {
            if (isProcessing)
            {
                // Already running: this succeeds only by resuming a paused queue, so Start on a
                // running, unpaused queue returns false.
                return IsPaused && Resume();
            }

            // Each run gets a signaled event and a fresh token, since Stop leaves the previous
            // token cancelled.
            queuePauseEvent?.Dispose();
            queuePauseEvent = new ManualResetEvent(true);

            tokenSource?.Dispose();
            tokenSource = new CancellationTokenSource();

            // Set before queuing the worker so its loop condition holds on entry.
            isProcessing = true;
            // The worker reads the field directly, so a collection that accepts adds must exist
            // before it starts.
            _ = GetOrCreateJobs();
            return ThreadPool.UnsafeQueueUserWorkItem(ProcessQueuedItems, null);
        }

        /// <summary>
        /// Stop processing all queued actions after processing the current action.
        /// </summary>
        public void Stop()
        {
            if (!isProcessing || jobs == null)
            {
                return;
            }

            isProcessing = false;
            // Cancelling the token wakes a worker blocked in Take; an action already running is
            // not interrupted.
            jobs.CompleteAdding();
            tokenSource!.Cancel();

            if (IsPaused)
            {
                // A paused worker waits on the event, so it must be released to see the
                // cancellation and exit.
                _ = queuePauseEvent!.Set();
                IsPaused = false;
            }
        }

        /// <summary>
        /// Pauses the current queue.
        /// </summary>
        public bool Pause()
        {
            if (!isProcessing || IsPaused)
            {
                return false;
            }

            // The worker blocks before its next Take, so the running action finishes first; a
            // worker already waiting in Take still runs the next enqueued action.
            return IsPaused = queuePauseEvent!.Reset();
        }

        /// <summary>
        /// Resume the current queue.
        /// </summary>
        public bool Resume()
        {
            if (!isProcessing || !IsPaused)
            {
                return false;
            }

            IsPaused = !queuePauseEvent!.Set();
            return !IsPaused;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Allows an <see cref="ActionQueue" /> to attempt to free resources and perform other cleanup operations before the <see cref="ActionQueue" /> is reclaimed by garbage collection.
        /// </summary>
        /// <param name="disposing">The disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Stop signals the worker to exit before the collection, event and token are
                    // disposed.
                    Stop();
                    jobs?.Dispose();
                    queuePauseEvent?.Dispose();
                    tokenSource?.Dispose();
                }

                // Set after disposal; the worker's exception filter reads it.
                disposed = true;
            }
        }

        private void ProcessQueuedItems(object? a)
        {
            while (isProcessing)
            {
                try
                {
                    // This will effectively pause the queue (and block the thread)
                    _ = queuePauseEvent!.WaitOne();

                    // Blocks until an action arrives or the token is cancelled; cancellation
                    // throws OperationCanceledException and ends the loop.
                    if (jobs!.Take(tokenSource!.Token) is Action action)
                    {
                        PerformAction(action);
                    }
                }
                catch (ObjectDisposedException) when (disposed || !isProcessing)
                {
                    // An OperationCanceledException will first be thrown in the next loop
                    break;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        private void PerformAction(object? action)
        {
            if (exceptionHandler == null)
            {
                (action as Action)?.Invoke();
                return;
            }

            // Non-critical exceptions go to the handler and the loop continues with the next
            // action; critical ones still propagate.
            try
            {
                (action as Action)?.Invoke();
            }
            catch (Exception e) when (!e.IsCriticalException())
            {
                exceptionHandler.ProcessException(this, e);
            }
        }

        private BlockingCollection<Action> GetOrCreateJobs()
        {
            // Locked so concurrent Enqueue and Start calls end up sharing one collection.
            lock (jobsSync)
            {
                var recreateQueue = false;
                var currentJobCollection = jobs;
                if (currentJobCollection == null)
                {
                    recreateQueue = true;
                }
                else if (currentJobCollection.IsAddingCompleted)
                {
                    // A collection marked complete rejects further adds, so it is replaced.
                    currentJobCollection.Dispose();
                    recreateQueue = true;
                }

                if (recreateQueue)
                {
                    jobs = new BlockingCollection<Action>(new ConcurrentQueue<Action>());
                }

                return jobs!;
            }
        }
    }
}
