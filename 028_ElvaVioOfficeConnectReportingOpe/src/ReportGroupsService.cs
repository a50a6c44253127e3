using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Provides methods for retrieving report group information and manipulating report groups.
    /// </summary>
    public abstract class ReportGroupsService
    {
        /// <summary>
        /// Gets the document manager.
        /// </summary>
        protected DocumentManager DocumentManager { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportGroupsService"/> class.
        /// </summary>
        /// <param name="documentManager">The document manager on which to operate.</param>
        protected ReportGroupsService(DocumentManager documentManager)
        {
            DocumentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
        }

        /// <summary>
        /// Returns whether or not the specified workbook has report groups.
        /// </summary>
        /// <param name="workbookClient">The workbook to check for groups in.</param>
        /// <returns>True if the workbook has report groups, false otherwise.</returns>
        public bool WorkbookHasGroups(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            var documentId = workbookClient.GetDocumentId();
            Document document = DocumentManager.GetDocument(documentId);
            // A document that is not loaded, or has no report definition, counts as having no
            // groups.
            return document?.GetDefinition<ReportDocumentDefinition>()?.HasGroups ?? false;
        }

        /// <summary>
        /// Updates the grid surface based on the added locations result(s).
        /// </summary>
        /// <param name="session">The data session.</param>
        /// <param name="workbookClient">The workbook.</param>
        /// <param name="document">The document</param>
        /// <param name="applyInfo">The add locations results.</param>
        protected static void HandleAddedLocations(DataSession session, IWorkbookClient workbookClient,
            Document document, IEnumerable<ApplyResultInfo> applyInfo)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            // No results means nothing to redraw, so return before building a ContentService.
            if (applyInfo == null || !applyInfo.Any())
            {
                return;
            }

            //The inserted content may have affected other report parts or groups, so update the entire model doc.
            var contentService = new ContentService(session, document);

            // Results are grouped by sheet so each worksheet client is fetched and its surface
            // updated once, however many locations it holds.
            foreach (var groupedResult in applyInfo.GroupBy(r => LocationHelper.GetSheetInfo(r.Location).SheetKey))
            {
                // The description is built per sheet group from the whole-document content
                // service, so cells changed outside the inserted locations are included.
                var updateCells = contentService.GetDescription(groupedResult);

                var grid = workbookClient.GetWorksheetClient(groupedResult.Key);

                //Update the sheet.
                ApplyReportPartContentHelper.UpdateGridSurface(grid, updateCells);
            }
        }

        /// <summary>
        /// Helper method: Hooked into the DocumentModel so when a sheet within a report workbook is modified, 
        /// the document change manager recognizes and notifies any subscribers of ReportGroupsService of the changes.
        /// </summary>
        /// <param name="document">The document instance</param>
        /// <param name="updatedSheets">The sheets that were updated in a report (via a change in grid surface caused by Report Groups), null if the entire workbook was affected.</param>
        /// <param name="changeType">The change type which led to the Document Change</param>
        protected void HandleUpdatedSheets(Document document, IEnumerable<Sheet> updatedSheets, ReportGroupChangeType changeType)
        {
            if (document == null)
            { 
                throw new ArgumentNullException(nameof(document));
            }

            // Null means the whole workbook changed: one document-level event is raised and no
            // per-sheet events.
            if (updatedSheets == null)
            {
                DocumentManager.OnDocumentChanged(this, new ReportGroupsChangedEventArgs(document, changeType));
            }
            else
            {
                // The document event goes first, then one sheet event per updated sheet; an empty
                // sheet list raises only the document event.
                DocumentManager.OnDocumentChanged(this, new ReportGroupsChangedEventArgs(document, updatedSheets, changeType));
                foreach (var sheet in updatedSheets)
                {
                    DocumentManager.OnSheetChanged(this, new SheetChangedEventArgs(sheet, document));
                }
            }
        }
    }
}
