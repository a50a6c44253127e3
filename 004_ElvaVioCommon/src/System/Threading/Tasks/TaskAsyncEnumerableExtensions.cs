/*
 * Turns an async sequence into a blocking IEnumerable. When a MoveNextAsync has not already
 * finished, the event's Set is registered as the awaiter's continuation and the thread blocks
 * until it fires. One event is created lazily and reused across elements and for disposal.
 * Disposal likewise blocks until complete and rethrows any exception it raised.
 */
namespace System.Threading.Tasks
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using ElvaVio.Common;
    using Diagnostics.CodeAnalysis;

    public static class TaskAsyncEnumerableExtensions
    {
        /// <summary>
        /// Because this is an iterator, the whole body, including the null check, runs only when
        /// enumeration starts. Cancellation reaches the source through GetAsyncEnumerator.
        /// </summary>
        public static IEnumerable<T> ToBlockingEnumerable<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)] T>(this IAsyncEnumerable<T> source, CancellationToken cancellationToken = default)
        {
            Throw.IfNull(source, nameof(source));

            var enumerator = source.GetAsyncEnumerator(cancellationToken);
            ManualResetEventWithAwaiterSupport? resetEvent = null;
            try
            {
                while (true)
                {
                    var moveNextTask = enumerator.MoveNextAsync();
                    if (!moveNextTask.IsCompleted)
                    {
                        // We should only set up the continuation if the task didn't complete.
                        resetEvent ??= new ManualResetEventWithAwaiterSupport();
                        resetEvent.Wait(moveNextTask.ConfigureAwait(false).GetAwaiter());
                    }

                    // Result rethrows any fault from MoveNextAsync, and false means the source is
                    // exhausted.
                    if (!moveNextTask.Result)
                    {
                        break;
                    }
                    yield return enumerator.Current;
                }
            }
            finally
            {
                var disposeTask = enumerator.DisposeAsync();
                if (!disposeTask.IsCompleted)
                {
                    // DisposeAsync will virtually always return a completed ValueTask
                    var disposeEvent = resetEvent ?? new ManualResetEventWithAwaiterSupport();
                    disposeEvent.Wait(disposeTask.ConfigureAwait(false).GetAwaiter());
                }

                // Observe any exception that might be thrown during disposal.
                disposeTask.GetAwaiter().GetResult();
            }
        }

        private sealed class ManualResetEventWithAwaiterSupport : ManualResetEventSlim
        {
            private readonly Action onCompleted;
            public ManualResetEventWithAwaiterSupport()
            {
                onCompleted = Set;
            }

            /// <summary>
            /// The continuation delegate is cached in a field, so no new delegate is made per wait.
            /// Reset after Wait returns the event to unsignaled so the next call blocks again.
            /// </summary>
            public void Wait<TAwaiter>(TAwaiter awaiter) where TAwaiter : ICriticalNotifyCompletion
            {
                awaiter.UnsafeOnCompleted(onCompleted);
                Wait();
                Reset();
            }
        }
    }
}
