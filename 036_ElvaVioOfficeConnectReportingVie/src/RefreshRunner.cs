/*
 * Turns each refresh request into a list of sheet ids, with a report scope for location-based
 * requests, and sends them all to the private Refresh method. The requests cover the selected
 * range, selected or named sheets, the active sheet, the whole workbook, explicit locations or a
 * given scope. Refresh raises RefreshStarted and creates a progress client tied to a new
 * cancellation token source. It then gets a refresh client from the factory, runs a
 * ReportRefreshOperation and raises RefreshCompleted in a finally block. The tracker of workbooks
 * being refreshed is shared with the CanRefreshProvider and with each operation. The runner itself
 * never adds to it, yet the in-progress checks and the cancel read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Bridge;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Runs the refreshes the user asks for. Each refresh runs the report refresh operation on the
    /// sheets, or rows or columns of a sheet, it targets, with a progress window that can cancel it; the workbooks being
    /// refreshed are tracked so that the refresh checks and the cancel find them.
    /// </summary>
    public class RefreshRunner : IRefreshRunner
    {
        /// <summary>
        /// Keyed by workbook identity; the value is the token source whose Cancel stops that
        /// workbook's refresh.
        /// </summary>
        private readonly ConcurrentTracker<Identity, CancellationTokenSource> workbooksCurrentlyRefreshed = new ConcurrentTracker<Identity, CancellationTokenSource>();
        private readonly ApplicationSession applicationSession;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IReportMessageClient messageClient;
        private readonly IFeatureAvailabilityClient featureAvailabilityClient;
        private readonly ReportRefreshClientFactory refreshClientFactory;
        private readonly CanRefreshProvider canRefreshProvider;

        public RefreshRunner(
            ApplicationSession applicationSession,
            ISpreadsheetApplicationClient applicationClient,
            IReportMessageClient messageClient,
            IFeatureAvailabilityClient featureAvailabilityClient,
            ReportRefreshClientFactory refreshClientFactory)
        {
            this.applicationSession = Throw.IfNull(applicationSession, nameof(applicationSession));
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.messageClient = Throw.IfNull(messageClient, nameof(messageClient));
            this.featureAvailabilityClient = Throw.IfNull(featureAvailabilityClient, nameof(featureAvailabilityClient));
            this.refreshClientFactory = Throw.IfNull(refreshClientFactory, nameof(refreshClientFactory));
            // The provider gets this same tracker instance, so its answers see the same set of
            // refreshing workbooks as IsRefreshInProgress.
            this.canRefreshProvider = new CanRefreshProvider(this.workbooksCurrentlyRefreshed, applicationSession, applicationClient, applicationClient.LocationManager);
        }

        public event EventHandler<UpdatingDataStatusChangedEventArgs> RefreshStarted;

        /// <summary>
        /// Raised from a finally block, so it follows every RefreshStarted, also when the refresh
        /// throws or is cancelled.
        /// </summary>
        public event EventHandler<UpdatingDataStatusChangedEventArgs> RefreshCompleted;

        public Task RefreshSelectedRange(IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            IEnumerable<ILocationInfo> selectedLocations = this.applicationClient.LocationProvider.GetSelectedLocations();
            // Locations selected in the application are mapped to this workbook's locations, then
            // refreshed by rows, columns or sheets as RefreshLocations decides.
            return this.RefreshLocations(workbookClient, workbookClient.LocationManager.GetLocations(selectedLocations));
        }

        public Task RefreshSelectedSheets(IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            return this.RefreshSheets(workbookClient, workbookClient.SelectedSheetNames);
        }

        public Task RefreshSheets(IWorkbookClient workbookClient, IEnumerable<string> sheetNames)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            // Each name is resolved to its sheet id eagerly with ToList, so the worksheet lookups
            // happen before the refresh starts.
            return this.Refresh(workbookClient, sheetNames.Select(n => workbookClient.GetWorksheetClient(n).GetSheetId()).ToList());
        }

        public Task RefreshActiveSheet(IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            return this.Refresh(workbookClient, new[] { workbookClient.GetActiveWorksheetClient().GetSheetId() });
        }

        public Task RefreshWorkbook(IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            // Only reporting sheets are refreshed; a workbook with none gives an empty list, and
            // Refresh then returns at once without events.
            return this.Refresh(workbookClient, workbookClient.WorksheetClients.Where(c => c.IsReportingSheet).Select(c => c.GetSheetId()).ToList());
        }

        /// <summary>
        /// Only the rows or columns of the locations are refreshed when they lie on one sheet and
        /// are all rows or all columns; otherwise the sheets that hold them.
        /// </summary>
        public Task RefreshLocations(IWorkbookClient workbookClient, IEnumerable<Location> locations)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            return this.RefreshScope(workbookClient, ReportScopeBuilder.CreateReportScope(locations));
        }

        public Task RefreshScope(IWorkbookClient workbookClient, ReportScope scope)
        {
            Throw.IfNull(scope, nameof(scope));
            // A scope over all sheets ignores its own sheet ids and refreshes every reporting
            // sheet without the scope; otherwise the scope narrows the refresh to its rows or
            // columns.
            return scope.IsAllSheets
                ? this.RefreshWorkbook(workbookClient)
                : this.Refresh(workbookClient, scope.SheetIds, scope);
        }

        /// <summary>
        /// The refreshed results are written to the grid, which grows to hold them: the dynamic
        /// hierarchy recorded at the location gets the rows or columns of its descendants with data.
        /// </summary>
        public Task RefreshAndExpandLocation(IWorkbookClient workbookClient, Location location)
        {
            ReportScope scope = ReportScopeBuilder.CreateReportScope(new[] { location });
            // The updater works on this workbook's data session and location manager. It is handed
            // to the refresh client, which is the only difference from a plain scoped refresh.
            var structureUpdater = new ReportStructureUpdater(this.applicationSession.DocumentManager, workbookClient.LocationManager, this.applicationClient.SettingsProvider, this.applicationSession.GetDataSession(workbookClient.Identity), workbookClient);
            return this.Refresh(workbookClient, scope.SheetIds, scope, structureUpdater);
        }

        public bool IsRefreshInProgress(IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            // True only while an entry for this workbook's identity is in the tracker.
            return this.workbooksCurrentlyRefreshed.IsTracked(workbookClient.Identity);
        }

        public bool IsRefreshInProgress()
        {
            return !this.workbooksCurrentlyRefreshed.IsEmpty;
        }

        public void CancelRefreshIfInProgress(Identity workbookIdentity)
        {
            // When the workbook has no entry, nothing happens; otherwise Cancel signals the token
            // source that was passed to the progress client and the operation.
            if (this.workbooksCurrentlyRefreshed.TryGetData(workbookIdentity, out CancellationTokenSource tokenSource))
            {
                tokenSource.Cancel();
            }
        }

        public bool CanRefreshSelectedRange(IWorkbookClient workbookClient) => this.canRefreshProvider.CanRefreshSelectedRange(workbookClient);

        public bool CanRefreshSelectedSheets(IWorkbookClient workbookClient) => this.canRefreshProvider.CanRefreshSelectedSheets(workbookClient);

        public bool CanRefreshActiveSheet(IWorkbookClient workbookClient) => this.canRefreshProvider.CanRefreshActiveSheet(workbookClient);

        public bool CanRefreshLocations(IWorkbookClient workbookClient, IEnumerable<Location> locations) => this.canRefreshProvider.CanRefreshLocations(workbookClient, locations);

        public bool CanRefreshSheets(IWorkbookClient workbookClient, IEnumerable<Guid> sheetIds) => this.canRefreshProvider.CanRefreshSheets(workbookClient, sheetIds);

        public bool CanRefreshSheets(IWorkbookClient workbookClient, IEnumerable<IWorksheetClient> worksheetClients) => this.canRefreshProvider.CanRefreshSheets(workbookClient, worksheetClients);

        private async Task Refresh(IWorkbookClient workbookClient, IEnumerable<Guid> sheetIds, ReportScope scope = null, IReportStructureUpdater structureUpdater = null)
        {
            // A null or empty id list ends the task at once, with no progress window and neither
            // event raised.
            if (sheetIds.IsNullOrEmpty())
            {
                return;
            }

            // The source lives only for this one refresh and is disposed after the operation and
            // RefreshCompleted have finished.
            using (var tokenSource = new CancellationTokenSource())
            {
                this.RefreshStarted?.Invoke(this, new UpdatingDataStatusChangedEventArgs(workbookClient.Identity));
                try
                {
                    // The token source goes to the progress client as well, so cancelling from the
                    // progress window cancels the operation.
                    IProgressClient progressClient = this.applicationClient.GetProgressClient(false, Strings.ProgressStatusRefresh, tokenSource);
                    ReportRefreshClient refreshClient = await this.refreshClientFactory.CreateAsync(progressClient).ConfigureAwait(false);
                    // Null for every request except RefreshAndExpandLocation, which is the only
                    // caller that passes an updater.
                    refreshClient.StructureUpdater = structureUpdater;
                    var operation = new ReportRefreshOperation(
                        workbookClient,
                        this.applicationSession.DocumentManager,
                        progressClient,
                        this.messageClient,
                        this.applicationClient,
                        this.featureAvailabilityClient,
                        refreshClient,
                        this.workbooksCurrentlyRefreshed);
                    // Without a scope the listed sheets are refreshed whole; with one, the
                    // operation receives only the scope. ConfigureAwait(false) lets the rest of
                    // the method, RefreshCompleted included, run off the calling thread.
                    await (scope == null ? operation.Refresh(sheetIds, tokenSource) : operation.Refresh(scope, tokenSource)).ConfigureAwait(false);
                }
                finally
                {
                    // Runs even when the factory or the operation throws; the exception still
                    // reaches whoever awaits the returned task.
                    this.RefreshCompleted?.Invoke(this, new UpdatingDataStatusChangedEventArgs(workbookClient.Identity));
                }
            }
        }
    }
}
