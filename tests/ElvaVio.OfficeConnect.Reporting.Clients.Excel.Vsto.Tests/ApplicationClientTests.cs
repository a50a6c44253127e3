using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Tests;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto.Tests
{
    /// <summary>
    /// Work run by the application client on Excel's UI thread.
    /// </summary>
    public class ApplicationClientTests
    {
        /// <summary>
        /// An action that resumes on the UI thread runs to its end with screen updates off, and
        /// they come back on afterwards.
        /// </summary>
        [Fact]
        public void ScreenUpdatesStayOffForAnActionResumingOnTheUIThread()
        {
            var bench = new Bench();
            bool? updatingAfterAwait = null;

            var task = UIThread.Run(() => bench.ApplicationClient.ExecuteWithoutScreenUpdatesAsync(async () =>
            {
                await Task.Yield();
                updatingAfterAwait = bench.Application.ScreenUpdating;
            }));

            Assert.True(task != null && task.Wait(TimeSpan.FromSeconds(5)), "The UI thread blocked waiting on itself.");
            Assert.False(updatingAfterAwait);
            Assert.True(bench.Application.ScreenUpdating);
        }

        /// <summary>
        /// A thread with a synchronization context that runs posted work on that thread, as
        /// Excel's UI thread has.
        /// </summary>
        private sealed class UIThread : SynchronizationContext
        {
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state) => this.queue.Add(() => d(state));

            /// <summary>
            /// Starts the work on a background UI thread, which runs posted work until the work's
            /// task ends; gives that task, or null if starting it has not returned within 5 s.
            /// </summary>
            public static Task Run(Func<Task> start)
            {
                var context = new UIThread();
                Task task = null;
                var thread = new Thread(() =>
                {
                    SetSynchronizationContext(context);
                    task = start();
                    task.ContinueWith(_ => context.queue.CompleteAdding(), TaskScheduler.Default);
                    foreach (var work in context.queue.GetConsumingEnumerable())
                    {
                        work();
                    }
                }) { IsBackground = true };
                thread.Start();
                thread.Join(TimeSpan.FromSeconds(5));
                return task;
            }
        }
    }
}
