using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Awaitable application access, including events, hidden sheets, settings and guarded
    /// execution.
    /// </summary>
    public interface ISpreadsheetApplicationClientAsync
    {
        /// <summary>
        /// Gets the <see cref="ILocationManagerAsync"/>.
        /// </summary>
        ILocationManagerAsync LocationManagerAsync { get; }

        /// <summary>
        /// Gets the <see cref="ILocationManager"/>.
        /// </summary>
        ILocationManager LocationManager { get; }

        /// <summary>
        /// Returns true if the spreadsheet is changing the calculation state of the spreadsheet.
        /// </summary>
        bool IsCalculationChanging { get; }

        /// <summary>
        /// Occurs when a sheet has been calculated.
        /// </summary>
        event EventHandler<SheetEventArgs> SheetCalculate;

        /// <summary>
        /// Occurs when a sheet has been activated.
        /// </summary>
        event EventHandler<SheetEventArgs> SheetActivate;

        /// <summary>
        /// Gets the client for maintaining hidden sheets.
        /// </summary>
        IHiddenSheetClient HiddenSheetClient { get; }

        /// <summary>
        /// Strongly typed application settings
        /// </summary>
        IApplicationSettings ApplicationSettings { get; }

        /// <summary>
        /// Executes the specified action without refreshing the spreadsheet application UI.
        /// </summary>
        Task ExecuteWithoutScreenUpdatesAsync(Func<Task> action);

        /// <summary>
        /// Gets the client for the active workbook
        /// </summary>
        IWorkbookClientAsync GetActiveWorkbookClient();

        /// <summary>
        /// Gets all workbook references that are currently open
        /// </summary>
        IEnumerable<IWorkbookClientAsync> GetAllOpenContainerClients();

        /// <summary>
        /// Gets the specified workbook client and optionally performs validation to determine if the workbook
        /// was compatiable with the currently loaded spreadsheet client ext.
        /// </summary>
        Task<IWorkbookClientAsync> GetContainerClientAsync(string fullName);

        /// <summary>
        /// Gets the specified workbook client and optionally performs validation to determine if the workbook
        /// </summary>
        Task<IWorkbookClientAsync> GetContainerClientAsync(Guid documentId);

        /// <summary>
        /// Awaitable worksheet lookup by book name and sheet id.
        /// </summary>
        Task<IWorksheetClientAsync> GetWorksheetClientAsync(string bookName, Guid sheetId);

        /// <summary>
        /// Awaitable check for an open workbook by full name.
        /// </summary>
        Task<bool> HasWorkbookAsync(string fullName);

        /// <summary>
        /// Gets the list separator used when building lists and formulas.
        /// </summary>
        string GetListSeparator();

        /// <summary>
        /// Returns whether the action could be run.
        /// </summary>
        Task<bool> TryExecuteAsync(Action action);
        /// <summary>
        /// Awaitable form of guarded execution for an asynchronous action.
        /// </summary>
        Task TryExecuteAsync(Func<Task> action);

        /// <summary>
        /// Guarded execution that waits up to the timeout, reporting the wait message to progress,
        /// and supports cancellation.
        /// </summary>
        Task TryExecute(Action action, bool suppressScreenUpdates, TimeSpan timeout, IProgress<ProgressStatus> progressProvider, string currentMessage, string waitMessage, CancellationToken cancellationToken);
        /// <summary>
        /// Guarded execution for an asynchronous action, with the same timeout, progress and
        /// cancellation options.
        /// </summary>
        Task TryExecuteAsync(Func<Task> action, bool suppressScreenUpdates, TimeSpan timeout, IProgress<ProgressStatus> progressProvider, string currentMessage, string waitMessage, CancellationToken cancellationToken);

        /// <summary>
        /// Guarded execution that returns the result of the function.
        /// </summary>
        Task<T> TryExecute<T>(Func<T> func, bool suppressScreenUpdates, TimeSpan timeout, IProgress<ProgressStatus> progressProvider, string currentMessage, string waitMessage, CancellationToken cancellationToken);
    }
}
