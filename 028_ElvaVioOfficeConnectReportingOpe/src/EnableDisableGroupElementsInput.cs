using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// An operation input to disable group elements.
    /// </summary>
    public class EnableDisableGroupElementsInput
    {
        /// <summary>
        /// A client proxy used to interact with Excel.
        /// </summary>
        public ISpreadsheetApplicationClient SpreadsheetApplicationClient
        {
            get;
        }

        /// <summary>
        /// The document that is currently shown in the Add-In.
        /// </summary>
        public Document Document
        {
            get;
        }

        /// <summary>
        /// The current workbook.
        /// </summary>
        public IWorkbookClient WorkbookClient
        {
            get;
        }

        /// <summary>
        /// The DataSession to run all service operations in
        /// </summary>
        public DataSession DataSession
        {
            get;
        }

        /// <summary>
        /// The update location service.
        /// </summary>
        public IUpdateLocationsService UpdateLocationService
        {
            get;
        }


        /// <summary>
        /// Creates a new instance of the <see cref="EnableDisableGroupElementsInput"/> class.
        /// </summary>
        /// <param name="applicationClient">The spreadsheet application client instance.</param>
        /// <param name="document">The document instance.</param>
        /// <param name="workbookClient">The client proxy for the workbook.</param>
        /// <param name="dataSession">The data session to use for service operations.</param>
        /// <param name="updateLocationsService">Update Locations service.</param>
        public EnableDisableGroupElementsInput(ISpreadsheetApplicationClient applicationClient, Document document, IWorkbookClient workbookClient, DataSession dataSession, IUpdateLocationsService updateLocationsService)
        {
            // All five dependencies are required. A null fails at construction with
            // ArgumentNullException rather than later when an operation uses it.
            SpreadsheetApplicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            Document = document ?? throw new ArgumentNullException(nameof(document));
            WorkbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            DataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            UpdateLocationService = updateLocationsService ?? throw new ArgumentNullException(nameof(updateLocationsService));
        }
    }
}
