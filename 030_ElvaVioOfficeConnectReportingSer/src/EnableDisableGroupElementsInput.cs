/*
 * Bundles five required collaborators into one immutable input object: the spreadsheet application
 * client, the document, the workbook client, the data session and the location-update service. The
 * constructor sets each read-only property once.
 */
using System;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class EnableDisableGroupElementsInput
    {
        public EnableDisableGroupElementsInput(
            ISpreadsheetApplicationClient applicationClient,
            Document document,
            IWorkbookClient workbookClient,
            DataSession dataSession,
            IUpdateLocationsService updateLocationsService)
        {
            // Arguments are checked in parameter order. The first null one raises
            // ArgumentNullException naming it, so a constructed instance never has a null
            // property.
            SpreadsheetApplicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            Document = document ?? throw new ArgumentNullException(nameof(document));
            WorkbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            DataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            UpdateLocationService = updateLocationsService ?? throw new ArgumentNullException(nameof(updateLocationsService));
        }

        public ISpreadsheetApplicationClient SpreadsheetApplicationClient { get; }
        public Document Document { get; }
        public IWorkbookClient WorkbookClient { get; }
        public DataSession DataSession { get; }
        public IUpdateLocationsService UpdateLocationService { get; }
    }
}
