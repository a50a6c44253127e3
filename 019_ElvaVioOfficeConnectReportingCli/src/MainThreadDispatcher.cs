using System;
using System.Threading.Tasks;
using ElvaVio.Common;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Runs work on the thread that owns the user interface, through that thread's dispatcher.
    /// </summary>
    public sealed class MainThreadDispatcher : IDispatcher
    {
        private readonly Dispatcher dispatcher;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainThreadDispatcher"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher of the user interface thread.</param>
        public MainThreadDispatcher(Dispatcher dispatcher)
        {
            this.dispatcher = Throw.IfNull(dispatcher, nameof(dispatcher));
        }

        /// <inheritdoc />
        public void Invoke(Action action)
        {
            this.dispatcher.Invoke(action);
        }

        /// <inheritdoc />
        public Task InvokeAsync(Action action)
        {
            return this.dispatcher.InvokeAsync(action).Task;
        }
    }
}
