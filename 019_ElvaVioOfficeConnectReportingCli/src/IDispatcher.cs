using System;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Runs work on the thread that owns the user interface.
    /// </summary>
    public interface IDispatcher
    {
        /// <summary>
        /// Runs the action on the user interface thread and waits for it.
        /// </summary>
        /// <param name="action">The action.</param>
        void Invoke(Action action);

        /// <summary>
        /// Runs the action on the user interface thread.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>A task that completes when the action has run.</returns>
        Task InvokeAsync(Action action);
    }
}
