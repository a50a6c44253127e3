using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Turns the suppression of a report on or off: records the state in the report document
    /// definition and hides or shows the rows and columns at the suppression locations of the
    /// report parts on every worksheet.
    /// </summary>
    public class SetReportSuppressionAction : ReversibleAsyncAction
    {
        private readonly IDocumentManager documentManager;
        private readonly IWorkbookClientAsync workbookClient;
        private readonly bool isSuppressActive;

        private Document document;
        private bool previousIsSuppressActive;

        public SetReportSuppressionAction(IDocumentManager documentManager, IWorkbookClientAsync workbookClient, bool isSuppressActive)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.isSuppressActive = isSuppressActive;
        }

        /// <summary>
        /// Hides (when <paramref name="isSuppressActive"/> is true) or shows the suppression
        /// locations of the report parts on the given worksheets, without changing the state
        /// recorded in the document.
        /// </summary>
        public static void Execute(Document document, IEnumerable<IWorksheetClient> worksheetClients, bool isSuppressActive)
        {
            ExecuteAsync(document, worksheetClients, isSuppressActive).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Hides (when <paramref name="isSuppressActive"/> is true) or shows the suppression
        /// locations of the report parts on the given worksheets, without changing the state
        /// recorded in the document.
        /// </summary>
        public static async Task ExecuteAsync(Document document, IEnumerable<IWorksheetClientAsync> worksheetClients, bool isSuppressActive)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (worksheetClients == null)
            {
                throw new ArgumentNullException(nameof(worksheetClients));
            }

            foreach (var worksheetClient in worksheetClients)
            {
                var sheetId = await worksheetClient.GetSheetIdAsync().ConfigureAwait(false);
                var sheetDefinition = document.GetSheet(sheetId)?.GetDefinition<ReportSheetDefinition>();
                if (sheetDefinition == null)
                {
                    continue;
                }

                var addresses = sheetDefinition.GetParts()
                    .SelectMany(p => p.Suppressions.SuppressionLocations)
                    .Select(l => l.GetCellAddress())
                    .Where(a => !a.IsEmpty)
                    .Distinct()
                    .ToList();
                if (addresses.Count > 0)
                {
                    await worksheetClient.SetVisibilityAsync(addresses, !isSuppressActive).ConfigureAwait(false);
                }
            }
        }

        protected override async Task<ActionResult> ExecuteInternalAsync()
        {
            this.document = this.documentManager.GetDocument(await this.workbookClient.GetDocumentIdAsync().ConfigureAwait(false));
            var definition = this.document?.GetDefinition<ReportDocumentDefinition>();
            if (definition == null)
            {
                return ActionResult.Failed;
            }

            this.previousIsSuppressActive = definition.AreLocationsHidden;
            await this.ApplyAsync(definition, this.isSuppressActive).ConfigureAwait(false);
            return ActionResult.Success;
        }

        protected override async Task<ActionResult> RevertInternalAsync()
        {
            var definition = this.document.GetDefinition<ReportDocumentDefinition>();
            await this.ApplyAsync(definition, this.previousIsSuppressActive).ConfigureAwait(false);
            return ActionResult.Success;
        }

        private async Task ApplyAsync(ReportDocumentDefinition definition, bool suppress)
        {
            definition.AreLocationsHidden = suppress;
            var worksheetClients = await this.workbookClient.GetWorksheetClientsAsync().ConfigureAwait(false);
            await ExecuteAsync(this.document, worksheetClients, suppress).ConfigureAwait(false);
            this.documentManager.OnDocumentChanged(this, new DocumentChangedEventArgs(this.document, DocumentChangeType.DefinitionChanged));
        }
    }
}
