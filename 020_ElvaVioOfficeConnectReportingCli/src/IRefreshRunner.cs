using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Refresh service entry point for the UI to request refreshes
    /// </summary>
    /// <remarks>
    /// The implementation should not be aware of UI concepts such as ribbon invalidation, dialogs,
    /// the spreadsheet container or refresh events. These should be abstracted into interfaces.
    /// </remarks>
    public interface IRefreshRunner : ICanRefreshProvider
    {
        /// <summary>
        /// Runs a refresh of the selected range in a workbook
        /// </summary>
        Task RefreshSelectedRange(IWorkbookClient workbookClient);

        /// <summary>
        /// Runs a refresh of selected sheets in the workbook
        /// </summary>
        Task RefreshSelectedSheets(IWorkbookClient workbookClient);

        /// <summary>
        /// Runs a refresh of the provided sheets in a workbook
        /// </summary>
        Task RefreshSheets(IWorkbookClient workbookClient, IEnumerable<string> sheetNames);

        /// <summary>
        /// Runs a refresh of the active sheet in a workbook
        /// </summary>
        Task RefreshActiveSheet(IWorkbookClient workbookClient);

        /// <summary>
        /// Runs a refresh in the workbook
        /// </summary>
        Task RefreshWorkbook(IWorkbookClient workbookClient);

        /// <summary>
        /// Runs a refresh of the provided locations in a workbook.
        /// </summary>
        Task RefreshLocations(IWorkbookClient workbookClient, IEnumerable<Location> locations);

        /// <summary>
        /// Runs a refresh of the provided scope in a workbook.
        /// </summary>
        Task RefreshScope(IWorkbookClient workbookClient, ReportScope scope);

        /// <summary>
        /// Runs a refresh of a location and expands the reporting grid to show results. Only valid for VSTO environment.
        /// Silently does nothing for Excel Add-In environment.
        /// </summary>
        Task RefreshAndExpandLocation(IWorkbookClient workbookClient, Location location);

        /// <summary>
        /// Checks if a refresh is in progress for a particular workbook.
        /// </summary>
        bool IsRefreshInProgress(IWorkbookClient workbookClient);

        /// <summary>
        /// Checks if a refresh is in progress for any workbook.
        /// </summary>
        bool IsRefreshInProgress();

        /// <summary>
        /// Cancels refresh for a particular workbook. Silently does nothing if no refresh in progress.
        /// </summary>
        void CancelRefreshIfInProgress(Identity workbookIdentity);

        /// <summary>
        /// Event raised when a refresh has started.
        /// </summary>
        event EventHandler<UpdatingDataStatusChangedEventArgs> RefreshStarted;

        /// <summary>
        /// Event raised when a refresh has completed.
        /// Consumers must always check the IsUpdatingData property for
        /// the status of the current refresh, which may not be the same one
        /// for which this event is raised.
        /// </summary>
        event EventHandler<UpdatingDataStatusChangedEventArgs> RefreshCompleted;
    }

}
