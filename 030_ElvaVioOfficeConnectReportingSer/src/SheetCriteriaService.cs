/*
 * Supplies the criteria definition of whichever worksheet is active in the workbook, creating the
 * reporting document, sheet and definition on demand. GetSheet resolves the active worksheet
 * client, the workbook's document and that document's sheet on every call. As a result,
 * Definition, CreateDefinition and OnCriteriaDefinitionChanged each act on the sheet that is
 * active at the moment they run.
 */
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Implementation of the <see cref="ReportCriteriaService"/> that manages
    /// the criteria for the active sheet of the active workbook.
    /// </summary>
    public class SheetCriteriaService : ReportCriteriaService
    {
        private readonly DataSession session;
        private readonly DocumentManager documentManager;
        private readonly IWorkbookClient workbookClient;
        private readonly IApplicationSettings applicationSettings;

        /// <inheritdoc />
        protected override ICriteriaDefinition Definition => this.GetSheet().Sheet?.GetDefinition<ReportSheetDefinition>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetCriteriaService"/> class.
        /// </summary>
        /// <param name="session">A session containing valid connection information.</param>
        /// <param name="documentManager">The workbook document manager.</param>
        /// <param name="workbookClient">The workbook client.</param>
        /// <param name="applicationSettings">The application settings.</param>
        public SheetCriteriaService(DataSession session, DocumentManager documentManager, IWorkbookClient workbookClient, IApplicationSettings applicationSettings)
            : base(session)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
        }

        /// <inheritdoc />
        protected override void OnCriteriaDefinitionChanged()
        {
            var (doc, sheet, _) = this.GetSheet();
            // Raises a full report-definition change for the active sheet through the document
            // manager. The document and sheet are passed as found and may be null when none exist
            // yet.
            this.documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(sheet, doc, ReportDefinitionChangeType.Full));
        }

        /// <inheritdoc />
        protected override ICriteriaDefinition CreateDefinition()
        {
            var (doc, sheet, client) = this.GetSheet();
            if (doc == null)
            {
                // A missing document is created from the session's valid report date for the
                // current time and its data instance. The sheet is still null at this point, so
                // the next step creates it in the new document.
                doc = this.documentManager.GetOrCreateReportingDocument(workbookClient, this.session.CalendarManager.GetValidReportDate(DateTime.Now), new ReportInstanceInfo(this.session.DataInstance), this.applicationSettings);
            }

            if (sheet == null)
            {
                sheet = doc.GetOrCreateReportingSheet(client, this.documentManager);
            }

            return sheet.GetOrCreateReportSheetDefinition();
        }

        private (Document Document, Sheet Sheet, IWorksheetClient SheetClient) GetSheet()
        {
            // Expects an active worksheet client: the sheet lookup below calls GetSheetId on it
            // without a null check.
            var sheetClient = this.workbookClient.GetActiveWorksheetClient();
            var doc = this.documentManager.GetDocument(workbookClient.GetDocumentId());
            // When the document is missing, the sheet is null as well, but the client is still
            // returned so that CreateDefinition can create the sheet from it.
            return (doc, doc?.GetSheet(sheetClient.GetSheetId()), sheetClient);
        }
    }
}
