namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using System;

    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

    /// <summary>
    /// Represents a report element management interface for the filters of the active worksheet.
    /// </summary>
    public class SheetTreeManager : ElementsTreeManager
    {
        private readonly DocumentManager documentManager;

        private readonly IWorkbookClient workbookClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetTreeManager"/> class.
        /// </summary>
        /// <param name="dataSession">The relevant data session.</param>
        /// <param name="documentManager">The document manager holding the workbook's document.</param>
        /// <param name="workbookClient">The workbook whose active sheet is read.</param>
        public SheetTreeManager(DataSession dataSession, DocumentManager documentManager, IWorkbookClient workbookClient)
            : base(dataSession)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
        }

        /// <inheritdoc />
        protected override ICriteriaDefinition Definition
        {
            get
            {
                // The active sheet is read each time, so the filters follow the sheet the user is on.
                Document document = this.documentManager.GetDocument(this.workbookClient);
                IWorksheetClient worksheetClient = this.workbookClient.GetActiveWorksheetClient();
                if (document == null || worksheetClient == null)
                {
                    return null;
                }

                return document.GetSheet(worksheetClient.GetSheetId())?.GetDefinition<ReportSheetDefinition>();
            }
        }
    }
}
