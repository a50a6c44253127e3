using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.Common
{
    /// <summary>
    /// Extensions for tasks.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Hands a task that nobody awaits (e.g. started from an event handler) to the caller's
        /// context: if it faults, its exception is rethrown there, as an unhandled exception,
        /// instead of being lost.
        /// </summary>
        public static void ThrowIfFaulted(this Task task)
        {
            Throw.IfNull(task, nameof(task));
            RethrowFault(task);
        }

        /// <summary>
        /// Waits until at least one of the tasks has completed, then up to
        /// <paramref name="millisecondsDelay"/> more (less if all complete earlier) for others to
        /// join, and returns the tasks that have completed by then.
        /// </summary>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> was cancelled while waiting.</exception>
        public static async Task<IEnumerable<Task<T>>> WhenOneOrMore<T>(this IEnumerable<Task<T>> tasks, int millisecondsDelay, CancellationToken cancellationToken)
        {
            List<Task<T>> taskList = Throw.IfNull(tasks, nameof(tasks)).ToList();
            if (taskList.Count > 0)
            {
                await Task.WhenAny(Task.WhenAny(taskList), Task.Delay(Timeout.Infinite, cancellationToken)).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();

                await Task.WhenAny(Task.WhenAll(taskList), Task.Delay(millisecondsDelay, cancellationToken)).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
            }

            return taskList.Where(task => task.IsCompleted).ToList();
        }

        /// <summary>
        /// An async void method raises its exception on the synchronization context that was
        /// current when it started (the thread pool when there is none).
        /// </summary>
        private static async void RethrowFault(Task task)
        {
            await task;
        }
    }
}
