using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Base class for services that handle the report groups for a document.
    /// </summary>
    public abstract class ReportGroupsService
    {
        /// <summary>
        /// Returns the document manager.
        /// </summary>
        protected DocumentManager DocumentManager { get; private set; }

        /// <summary>
        /// Constructs a new report groups service.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        protected ReportGroupsService(DocumentManager documentManager)
        {
            this.DocumentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
        }

        /// <summary>
        /// Returns whether or not the given workbook contains report groups.
        /// </summary>
        /// <param name="workbookClient">The workbook to check.</param>
        /// <returns>Whether or not the given workbook contains report groups.</returns>
        public bool WorkbookHasGroups(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            var document = this.DocumentManager.GetDocument(workbookClient.GetDocumentId());
            // Missing document or report definition counts as having no groups.
            return document != null && document.GetDefinition<ReportDocumentDefinition>()?.HasGroups == true;
        }

        /// <summary>
        /// Applies contents to the newly added locations 
        /// </summary>
        protected static void HandleAddedLocations(DataSession session, IWorkbookClient workbookClient, Document document, IEnumerable<ApplyResultInfo> applyInfo)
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

            // Null and empty input both mean nothing to apply.
            if (applyInfo == null || !applyInfo.Any())
            {
                return;
            }

            var contentService = new ContentService(session, document);

            // Groups results by sheet so each worksheet surface is rewritten once, not once per
            // location.
            var individualSheetsToUpdate = applyInfo.GroupBy(r => LocationHelper.GetSheetInfo(r.Location).SheetKey);
            foreach (var sheet in individualSheetsToUpdate)
            {
                var cellValues = contentService.GetDescription(sheet);
                var worksheetClient = workbookClient.GetWorksheetClient(sheet.Key);

                ApplyReportPartContentHelper.UpdateGridSurface(worksheetClient, cellValues);
            }
        }

        /// <summary>
        /// Notifies the document and sheets of changes
        /// </summary>
        /// <param name="document">The document on which changes have been made.</param>
        /// <param name="updatedSheets">The sheets that have been updated or null if all sheets have been updated.</param>
        /// <param name="changeType">The type of change.</param>
        /// <exception cref="ArgumentNullException">Thrown if the document is null.</exception>
        protected void HandleUpdatedSheets(Document document, IEnumerable<Sheet> updatedSheets, ReportGroupChangeType changeType)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // Null means every sheet changed: only the document-wide event is raised and no
            // per-sheet events follow.
            if (updatedSheets == null)
            {
                this.DocumentManager.OnDocumentChanged(this, new ReportGroupsChangedEventArgs(document, changeType));
                return;
            }

            // The document event is raised before the per-sheet events, so document listeners see
            // the change first.
            this.DocumentManager.OnDocumentChanged(this, new ReportGroupsChangedEventArgs(document, updatedSheets, changeType));

            foreach (var updatedSheet in updatedSheets)
            {
                this.DocumentManager.OnSheetChanged(this, new SheetChangedEventArgs(updatedSheet, document));
            }
        }
    }
}
