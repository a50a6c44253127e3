/*
 * Reacts to spreadsheet sheet-activation and selection-change events by refreshing workbook status
 * and feature availability. RegisterEventsCore and UnregisterEventsCore attach and detach the two
 * handlers on the router. Each synchronous handler starts an async method and hands its task to
 * ThrowIfFaulted. Both async paths take the same AsyncLock, so a selection refresh and a
 * sheet-activation refresh run one at a time instead of interleaving calls on the shared status
 * client. Sheet activation first does the selection refresh, then reloads filters and updates
 * sheet status, user options and feature availability.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Operations;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// The implementation of the event listener client for the spreadsheet
    /// </summary>
    public class SpreadsheetEventListenerClient : EventListenerClient
    {
        readonly IWorkbookStatusClient workbookStatusClient;
        readonly ISpreadsheetEventRouter spreadsheetEventRouter;
        readonly IFeatureAvailabilityClient featureAvailabilityClient;
        readonly IEnumerable<IFeatureEnablement> featureEnablements;
        /// <summary>
        /// One lock per listener instance, shared by both handlers.
        /// </summary>
        readonly AsyncLock asyncLock;

        /// <summary>
        /// Constructs new <see cref="SpreadsheetEventListenerClient"/>
        /// </summary>
        public SpreadsheetEventListenerClient(IWorkbookStatusClient workbookStatusClient,
            ISpreadsheetEventRouter spreadsheetEventRouter,
            IFeatureAvailabilityClient featureAvailabilityClient,
            IEnumerable<IFeatureEnablement> featureEnablements) : base()
        {
            this.workbookStatusClient = Throw.IfNull(workbookStatusClient, nameof(workbookStatusClient));
            this.spreadsheetEventRouter = Throw.IfNull(spreadsheetEventRouter, nameof(spreadsheetEventRouter));
            this.featureAvailabilityClient = Throw.IfNull(featureAvailabilityClient, nameof(featureAvailabilityClient));
            // Unlike the other dependencies, this collection goes through Throw.IfNullOrEmpty
            // rather than Throw.IfNull.
            this.featureEnablements = Throw.IfNullOrEmpty(featureEnablements, nameof(featureEnablements));
            asyncLock = new AsyncLock();
        }

        /// <summary>
        /// Registers for the required spreadsheet events
        /// </summary>
        protected override void RegisterEventsCore()
        {
            spreadsheetEventRouter.SheetActivated += OnSheetActivated;
            spreadsheetEventRouter.SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Stops listening to spreadsheet events
        /// </summary>
        protected override void UnregisterEventsCore()
        {
            spreadsheetEventRouter.SheetActivated -= OnSheetActivated;
            // These are the same method groups on the same instance that RegisterEventsCore added,
            // so removing them detaches those subscriptions.
            spreadsheetEventRouter.SelectionChanged -= OnSelectionChanged;
        }

        /// <summary>
        /// Event handlers return void, so the task is not awaited here, and the handler returns
        /// before the refresh finishes.
        /// </summary>
        private void OnSelectionChanged(object sender, System.EventArgs e) => OnSelectionChangedAsync().ThrowIfFaulted();

        /// <summary>
        /// Do the required processing after the spreadsheet event has fired
        /// </summary>
        /// <param name="sender">The object raising the event</param>
        /// <param name="e">Sheet Event args for the required event</param>
        private void OnSheetActivated(object sender, SheetEventArgs e) => OnSheetActivatedAsync().ThrowIfFaulted();

        private async Task OnSelectionChangedAsync()
        {
            // Disposing the LockAsync result at the end of the using block releases the lock, even
            // if a call inside throws.
            using (await asyncLock.LockAsync().ConfigureAwait(false))
            {
                await OnActiveLocationChangedAsync().ConfigureAwait(false);
            }
        }

        private async Task OnSheetActivatedAsync()
        {
            using (await asyncLock.LockAsync().ConfigureAwait(false))
            {
                await OnActiveLocationChangedAsync().ConfigureAwait(false);
                // These steps run after the location refresh and inside the same lock, so a
                // selection change cannot run between them.
                await workbookStatusClient.ReloadSheetFilters().ConfigureAwait(false);
                await workbookStatusClient.UpdateActiveSheetStatus().ConfigureAwait(false);
                await workbookStatusClient.UpdateUserOptionsAsync(false).ConfigureAwait(false);
                await featureAvailabilityClient.UpdateAvailabilityAsync(featureEnablements).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Both handlers use this method, and each calls it only while holding asyncLock.
        /// </summary>
        private async Task OnActiveLocationChangedAsync()
        {
            await workbookStatusClient.UpdateAllOptionsAsync().ConfigureAwait(false);
            workbookStatusClient.UpdateSheetReviewInfo();
        }
    }
}
