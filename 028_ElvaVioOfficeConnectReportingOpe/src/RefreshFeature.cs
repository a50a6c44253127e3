using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Abstract classes used to consolidate duplicate logic for update operations.
    /// </summary>
    public abstract class RefreshFeature
    {
        /// <summary>
        /// Gets associated features, which by default is just Job Enqueue.
        /// </summary>
        public IEnumerable<string> AssociatedFeatures { get; }

        /// <summary>
        /// Gets the workbook client.
        /// </summary>
        protected IWorkbookClientAsync WorkbookClient { get; }

        /// <summary>
        /// Stays null with the two-argument constructor, and then a refresh never counts as in
        /// progress.
        /// </summary>
        private readonly ConcurrentTracker<Identity, System.Threading.CancellationTokenSource> tracker;
        private readonly IDocumentManager documentManager;

        /// <summary>
        /// Constructor for <see cref="RefreshFeature"/> that sets base properties.
        /// </summary>
        /// <param name="workbookClient">Workbook client to use for the initial feature check.</param>
        /// <param name="documentManager">The document manager used to find the workbook's document.</param>
        protected RefreshFeature(IWorkbookClientAsync workbookClient, IDocumentManager documentManager)
        {
            WorkbookClient = Throw.IfNull(workbookClient, nameof(workbookClient));
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));

            // Enablement of this feature is tied to the update-elements feature key.
            AssociatedFeatures = new[] {
                SwitchableFeature.UpdateElements.ToFeatureKey()
            };
        }

        protected RefreshFeature(IWorkbookClientAsync workbookClient, IDocumentManager documentManager, ConcurrentTracker<Identity, System.Threading.CancellationTokenSource> refreshTracker)
            : this(workbookClient, documentManager)
        {
            tracker = Throw.IfNull(refreshTracker, nameof(refreshTracker));
        }

        /// <summary>
        /// Checks that refresh isn't already in progress.
        /// </summary>
        /// <returns>Task where the result is true if there is no refresh in progress and false otherwise.</returns>
        public virtual Task<bool> IsEnabledAsync()
        {
            return Task.FromResult(!IsRefreshInProgress());
        }

        /// <summary>
        /// Checks if the sheet collection has at least one reporting sheet with parts to refresh.
        /// </summary>
        /// <param name="worksheetClients">The worksheet clients to check.</param>
        /// <returns>Task where the result is true if there is at least one editable sheet, false otherwise.</returns>
        protected async Task<bool> HasEditableReportingSheets(IEnumerable<IWorksheetClientAsync> worksheetClients)
        {
            Throw.IfNull(worksheetClients, nameof(worksheetClients));

            // The document is looked up from the workbook client itself, so worksheet clients are
            // assumed to belong to that workbook.
            var document = await documentManager.GetDocumentAsync(WorkbookClient).ConfigureAwait(false);

            return await HasEditableReportingSheets(worksheetClients, document).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks if the sheet collection has at least one reporting sheet with parts to refresh.
        /// </summary>
        /// <param name="worksheetClients">The worksheet clients to check.</param>
        /// <param name="document">The document collection used to find reporting sheet definitions.</param>
        /// <returns>Task where the result is true if there is at least one editable sheet, false otherwise.</returns>
        protected static async Task<bool> HasEditableReportingSheets(IEnumerable<IWorksheetClientAsync> worksheetClients, Document document)
        {
            Throw.IfNull(worksheetClients, nameof(worksheetClients));

            // Without a document no sheet can have a report definition, so nothing is editable.
            if (document is null) { return false; }

            foreach (var client in worksheetClients)
            {
                // Null clients and protected sheets are skipped rather than failing the whole
                // check.
                if (client is null || await client.IsProtectedAsync().ConfigureAwait(false)) { continue; }

                var sheetId = await client.GetSheetIdAsync().ConfigureAwait(false);
                // A sheet without an id has no report definition to look up.
                if (sheetId == Guid.Empty) { continue; }

                var definition = await document.GetReportSheetDefinitionAsync(sheetId).ConfigureAwait(false);
                // A missing definition counts the same as one without parts. The first qualifying
                // sheet ends the scan.
                if (definition?.HasParts ?? false)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tells us if refresh is in progress or not
        /// </summary>
        /// <returns>True or False for if refresh has a sync going.</returns>
        private bool IsRefreshInProgress()
        {
            // Refresh is tracked per workbook identity, so a refresh on one workbook does not
            // disable another.
            return tracker?.IsTracked(WorkbookClient.Identity) ?? false;
        }
    }
}
