using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Class to control the enablement and logic of Refresh Book.
    /// </summary>
    public class RefreshBookFeature : RefreshFeature, IFeatureEnablement
    {
        /// <summary>
        /// Constructor used for <see cref="RefreshBookFeature"/>.
        /// </summary>
        /// <param name="workbookClient">The workbook client to use for the initial validation check.</param>
        /// <param name="documentManager">The document manager used to update the model with sync information.</param>
        public RefreshBookFeature(IWorkbookClientAsync workbookClient, IDocumentManager documentManager) : base(workbookClient, documentManager)
        {
        }

        public RefreshBookFeature(IWorkbookClientAsync workbookClient, IDocumentManager documentManager, ConcurrentTracker<Identity, System.Threading.CancellationTokenSource> refreshTracker)
            : base(workbookClient, documentManager, refreshTracker)
        {
        }

        /// <summary>
        /// The key used to identify this feature.
        /// </summary>
        public string Identifier { get; } = SwitchableFeature.RefreshBook.ToFeatureKey();

        /// <summary>
        /// Feature is enabled when refresh is not in progress and the active workbook is a reporting workbook with at least
        /// one editable reporting sheet.
        /// </summary>
        /// <returns>True when refresh is not in progress and the active workbook is a reporting workbook with at least
        /// one editable reporting sheet, false otherwise.</returns>
        public override async Task<bool> IsEnabledAsync()
        {
            // The && short-circuits, so worksheet clients are fetched only when the base check
            // passes. Every sheet in the workbook is considered, not just the active one.
            return await base.IsEnabledAsync().ConfigureAwait(false)
                && await HasEditableReportingSheets(await WorkbookClient.GetWorksheetClientsAsync().ConfigureAwait(false)).ConfigureAwait(false);
        }
    }
}
