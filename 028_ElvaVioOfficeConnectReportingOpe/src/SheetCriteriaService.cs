/*
 * Finds and, when asked, creates the report definition of a worksheet in the current workbook.
 * Every operation first calls GetSheet, which resolves the worksheet client, the reporting
 * document registered for the workbook's id, and the sheet within that document. GetDefinition
 * only reads the definition. OnCriteriaDefinitionChanged reports a criteria change to the document
 * manager. CreateDefinition first builds the document if it is missing, then the sheet, and then
 * gets or creates the sheet's report definition.
 */
namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using ElvaVio.Reporting.DataAdapter;
    using System;

    public class SheetCriteriaService : ReportCriteriaService
    {
        private readonly IDataAccessClient dataAccessClient;
        private readonly IDocumentManager documentManager;
        private readonly IWorkbookClientAsync workbookClient;
        private readonly IApplicationSettings applicationSettings;
        /// <summary>
        /// Stays null when the four-argument constructor is used, and GetSheet then uses the
        /// workbook's active worksheet on each call.
        /// </summary>
        private readonly IWorksheetClientAsync worksheetClient;

        public SheetCriteriaService(IDataAccessClient dataAccessClient, IDocumentManager documentManager, IWorkbookClientAsync workbookClient, IApplicationSettings applicationSettings)
            : base(dataAccessClient)
        {
            this.dataAccessClient = dataAccessClient.IfNull<IDataAccessClient>(nameof(dataAccessClient));
            this.documentManager = documentManager.IfNull<IDocumentManager>(nameof(documentManager));
            this.workbookClient = workbookClient.IfNull<IWorkbookClientAsync>(nameof(workbookClient));
            this.applicationSettings = applicationSettings.IfNull<IApplicationSettings>(nameof(applicationSettings));
        }

        /// <summary>
        /// Fixes the worksheet instead of following the active one, and chains to the other
        /// constructor so its null checks still run.
        /// </summary>
        public SheetCriteriaService(IDataAccessClient dataAccessClient, IDocumentManager documentManager, IWorkbookClientAsync workbookClient, IApplicationSettings applicationSettings, IWorksheetClientAsync worksheetClient)
            : this(dataAccessClient, documentManager, workbookClient, applicationSettings)
        {
            this.worksheetClient = worksheetClient.IfNull(nameof(worksheetClient));
        }

        protected override async Task<ICriteriaDefinition> GetDefinition()
        {
            // Yields null when the workbook has no registered document or the document has no
            // sheet with that id.
            var (_, sheet, _) = await this.GetSheet().ConfigureAwait(false);

            return sheet?.GetDefinition<ReportSheetDefinition>();
        }

        protected override async Task OnCriteriaDefinitionChanged()
        {
            var (document, sheet, _) = await this.GetSheet().ConfigureAwait(false);
            this.documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(sheet, document, ReportDefinitionChangeType.CriteriaDefinition));
        }

        protected override async Task<ICriteriaDefinition> CreateDefinition()
        {
            var (document, sheet, worksheetClient) = await this.GetSheet().ConfigureAwait(false);

            // No document is registered for this workbook's id, so one is built from the current
            // data instance.
            if (document is null)
            {
                var dataInstance = await this.dataAccessClient.GetDataInstanceAsync().ConfigureAwait(false);

                var calendar = await this.dataAccessClient.CreateCalendarInfoProviderAsync().ConfigureAwait(false);
                // The document's reporting date is the calendar's valid report date for the local
                // current time, not the time itself.
                var reportingDate = await calendar.GetValidReportDateAsync(DateTime.Now).ConfigureAwait(false);
                document = await this.documentManager.GetOrCreateReportingDocumentAsync(this.workbookClient, reportingDate, new ReportInstanceInfo(dataInstance), this.applicationSettings).ConfigureAwait(false);
            }

            if (sheet is null)
            {
                // Uses the worksheet client returned by GetSheet, so the sheet is created for the
                // same worksheet whose id was just looked up.
                sheet = await document.GetOrCreateReportingSheetAsync(worksheetClient, this.documentManager).ConfigureAwait(false);
            }

            return sheet.GetOrCreateReportSheetDefinition();
        }

        /// <summary>
        /// The client is returned along with the document and sheet so callers reuse it rather than
        /// asking for the active worksheet a second time.
        /// </summary>
        private async Task<(Document document, Sheet sheet, IWorksheetClientAsync)> GetSheet()
        {
            var worksheetClient = this.worksheetClient ?? await this.workbookClient.GetActiveWorksheetClientAsync().ConfigureAwait(false);
            var document = this.documentManager.GetDocument(await this.workbookClient.GetDocumentIdAsync().ConfigureAwait(false));
            Guid sheetId = await worksheetClient.GetSheetIdAsync().ConfigureAwait(false);
            // The sheet id is always read, but the sheet is looked up only when a document exists;
            // otherwise both document and sheet are null.
            var sheet = document != null ? await document.GetSheetAsync(sheetId).ConfigureAwait(false) : null;
            return (document, sheet, worksheetClient);
        }
    }
}
