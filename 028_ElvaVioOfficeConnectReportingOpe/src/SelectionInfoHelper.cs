/*
 * Collects the context a reporting action needs from the current selection. That context is the
 * active workbook and worksheet clients, the book name, the matching document and sheet, and the
 * selected locations. GetSelectionInfo walks from the application client to the workbook, then the
 * worksheet, the document, and the sheet. It returns null as soon as a step finds nothing or the
 * workbook is not a reporting workbook, so callers must treat null as "no usable selection".
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Init-only holder filled once by GetSelectionInfo; a non-null instance always has a non-null
    /// workbook client, worksheet client, document and sheet.
    /// </summary>
    internal sealed class SelectionInfo
    {
        public string BookName { get; init; }

        public Document Document { get; init; }

        public IWorkbookClientAsync WorkbookClient { get; init; }

        public IWorksheetClientAsync WorksheetClient { get; init; }

        public Sheet Sheet { get; init; }

        public IEnumerable<ILocationInfo> Locations { get; init; }
    }

    internal class SelectionInfoHelper
    {
        private readonly ISpreadsheetApplicationClientAsync applicationClient;

        private readonly ILocationProviderAsync locationProvider;

        private readonly IDocumentManager documentManager;

        public SelectionInfoHelper(ISpreadsheetApplicationClientAsync applicationClient, ILocationProviderAsync locationProvider, IDocumentManager documentManager)
        {
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.locationProvider = Throw.IfNull(locationProvider, nameof(locationProvider));
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
        }
        
        /// <summary>
        /// The steps are ordered so that each lookup uses the result of the one before it. The book
        /// name and selected locations are read only after the sheet is found, and neither of them
        /// is checked for null.
        /// </summary>
        public async Task<SelectionInfo> GetSelectionInfo()
        {
            IWorkbookClientAsync workbookClient = applicationClient.GetActiveWorkbookClient();

            if (workbookClient is null)
                return null;

            bool isReportingWorkbook = await workbookClient.IsReportingWorkbookAsync().ConfigureAwait(false);
            if (!isReportingWorkbook)
                return null;

            var worksheetClient = await workbookClient.GetActiveWorksheetClientAsync().ConfigureAwait(false);
            if (worksheetClient is null)
                return null;

            var sheetId = await worksheetClient.GetSheetIdAsync().ConfigureAwait(false);
            // An empty sheet id is treated the same as having no active sheet.
            if (sheetId.IsEmpty())
                return null;

            var documentId = await workbookClient.GetDocumentIdAsync().ConfigureAwait(false);
            // The document is found through the manager by the workbook's document id; if no
            // document matches, the method returns null.
            var document = documentManager.GetDocument(documentId);

            if (document is null)
                return null;

            var sheet = await document.GetSheetAsync(sheetId).ConfigureAwait(false);
            if (sheet is null)
                return null;

            var bookName = await workbookClient.GetNameAsync().ConfigureAwait(false);

            // Selected locations are taken from the location provider as returned, without
            // filtering them to the active sheet.
            var selectedLocations = (await locationProvider.GetSelectedLocationsAsync().ConfigureAwait(false));

            return new SelectionInfo
            {
                BookName = bookName,
                Document = document,
                WorkbookClient = workbookClient,
                WorksheetClient = worksheetClient,
                Sheet = sheet,
                Locations = selectedLocations
            };
        }
    }
}
