using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Class to control the enablement and logic of Refresh Sheet.
    /// </summary>
    public class RefreshSheetFeature : RefreshFeature, IFeatureEnablement
    {
        /// <summary>
        /// Constructor used for <see cref="RefreshSheetFeature"/>.
        /// </summary>
        /// <param name="workbookClient">The workbook client to use for the initial validation check.</param>
        public RefreshSheetFeature(IWorkbookClientAsync workbookClient, IDocumentManager documentManager) : base(workbookClient, documentManager)
        {
        }

        public RefreshSheetFeature(IWorkbookClientAsync workbookClient, IDocumentManager documentManager, ConcurrentTracker<Identity, System.Threading.CancellationTokenSource> refreshTracker)
            : base(workbookClient, documentManager, refreshTracker)
        {
        }

        /// <summary>
        /// The key used to identify this feature.
        /// </summary>
        public string Identifier { get; } = SwitchableFeature.Refresh.ToFeatureKey();

        /// <summary>
        /// Feature is enabled when refresh is not in progress and the active workbook has at least
        /// one reporting sheet with parts.
        /// </summary>
        /// <returns>True when refresh is not in progress and the active workbook is has at least
        /// one reporting sheet with parts to refresh, false otherwise.</returns>
        public override async Task<bool> IsEnabledAsync()
        {
            // Returning early skips the active-sheet and document lookups while a refresh is
            // running.
            if (!await base.IsEnabledAsync().ConfigureAwait(false)) { return false; }

            var activeSheetClient = await WorkbookClient.GetActiveWorksheetClientAsync().ConfigureAwait(false);
            // Only the active sheet is checked. A null active client is skipped by the static
            // check, which gives false.
            return await HasEditableReportingSheets(new[] { activeSheetClient }).ConfigureAwait(false);
        }
    }
}
