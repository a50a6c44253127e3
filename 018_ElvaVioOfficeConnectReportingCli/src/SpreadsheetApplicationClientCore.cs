namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.Common;

    /// <summary>
    /// Base class for dealing with Excel.
    /// </summary>
    public abstract class SpreadsheetApplicationClientCore
    {
        /// <summary>
        /// The amount of time to wait before each attempt to access Excel in <see cref="TryExecute(System.Action,System.Boolean,System.TimeSpan,System.IProgress{ElvaVio.Common.ProgressStatus},string,string,System.Threading.CancellationToken)"/>.
        /// </summary>
        protected const int WaitTimeBetweenAttemptsToUpdateExcelInMilliseconds = 200;

        /// <summary>
        ///  Attempt to  execute action
        /// </summary>
        /// <param name="action">
        /// Performs the action
        /// </param>
        /// <param name="suppressScreenUpdates">
        /// If set to <c>true</c>, excel Screen will not update while  function is executing.
        /// </param>
        /// <param name="timeout">
        ///  Time until the action needs to be executed
        /// </param>
        /// <param name="progressProvider">
        ///  Check the progress of the current status
        /// </param>
        /// <param name="currentMessage">
        ///   The current message of the action
        /// </param>
        /// <param name="waitMessage">
        /// The waiting message to display on the Status bar when the system is busy
        /// </param>
        /// <param name="cancellationToken">
        /// Propagates notification that operations should be canceled
        /// </param>
        /// <returns>
        ///  Task as asynchronous operation
        /// </returns>
        public abstract Task TryExecute(Action action, bool suppressScreenUpdates, TimeSpan timeout, IProgress<ProgressStatus> progressProvider, string currentMessage, string waitMessage, CancellationToken cancellationToken);

        /// <summary>
        ///  Attempt to  execute action
        /// </summary>
        /// <typeparam name="T">
        ///  Type of the action
        /// </typeparam>
        /// <param name="func">
        /// Performs the action
        /// </param>
        /// <param name="suppressScreenUpdates">
        /// If set to <c>true</c>, excel Screen will not update while  function is executing
        /// </param>
        /// <param name="timeout">
        ///  Time until the action needs to be executed
        /// </param>
        /// <param name="progressProvider">
        ///  Check the progress of the current status
        /// </param>
        /// <param name="currentMessage">
        ///   The current message of the action
        /// </param>
        /// <param name="waitMessage">
        /// The waiting message to display on the Status bar when the system is busy
        /// </param>
        /// <param name="cancellationToken">
        /// Propagates notification that operations should be canceled
        /// </param>
        /// <returns>
        ///  Task as asynchronous operation
        /// </returns>
        public async Task<T> TryExecute<T>(Func<T> func, bool suppressScreenUpdates, TimeSpan timeout, IProgress<ProgressStatus> progressProvider, string currentMessage, string waitMessage, CancellationToken cancellationToken)
        {
            // func is checked here because the wrapped action would only fail later, when it runs
            // inside TryExecute.
            Throw.IfNull(func, nameof(func));
            // If the action never runs, for example on timeout or cancellation without an
            // exception, default(T) is returned.
            T result = default;

            // The generic overload adapts to the Action overload by capturing the result in a
            // closure. All retry, timeout and progress behaviour comes from the abstract
            // implementation.
            await this.TryExecute(
                () => result = func(),
                suppressScreenUpdates,
                timeout,
                progressProvider,
                currentMessage,
                waitMessage,
                cancellationToken).ConfigureAwait(false);

            return result;
        }
    }
}
