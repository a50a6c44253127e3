/*
 * Static entry points that clear report values from a workbook. Each builds a presentation
 * service, a location update service and a ReportValueClearingService over the given document. The
 * first overload clears the whole report with screen updates suspended, timing the work and
 * replacing query results with the given text or an empty string. The other two clear only the
 * given locations on one sheet; the shorter one uses the workbook's active worksheet. Arguments
 * are validated before any service is built, and the location overloads also throw on an empty
 * location list.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using ElvaVio.Common;
    using Common;
    using OfficeConnect.Common.Configuration;
    using Controller;
    using OfficeConnect.DocumentModel;
    using OfficeConnect.DocumentModel.Managers;
    using Locations;
    using System;
    using System.Collections.Generic;

    using Reporting.Clients.Interfaces;

    using Reporting.Common;
    using ISpreadsheetApplicationClient = Reporting.Clients.Interfaces.ISpreadsheetApplicationClient;

    public static class ClearContentHelper
    {
        public static void ClearContent(ISpreadsheetApplicationClient applicationClient, IWorkbookClient workbookClient, Document document, DocumentManager documentManager, string queryResultReplacementText = null)
        {
            // The start event is logged before validation. The completion event at the end is
            // reached only when nothing throws and the report definition exists.
            TimingEventSource.Log.EventStarted(EventType.ClearContent, string.Empty);

            if (applicationClient == null)
            {
                throw new ArgumentNullException(nameof(applicationClient));
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            
            if (documentManager == null)
            {
                throw new ArgumentNullException(nameof(documentManager));
            }

            // A document without a report definition has nothing to clear, so the method returns
            // quietly instead of throwing.
            if (document.GetDefinition<Reporting.DocumentModel.ReportDocumentDefinition>() == null)
            {
                //user has deleted report content
                return;
            }

            // Batching settings come from the shared configuration instance, so clearing follows
            // the same batching rules as other presentation work.
            var presentationService = new ReportPresentationService(workbookClient, false, ConfigurationInfo.Instance.IsPresentationBatchingEnabled, ConfigurationInfo.Instance.PresentationBatchCellCount);
            var updateLocationsService = new UpdateLocationsService(workbookClient.LocationManager, documentManager, document);
            // A null replacement text becomes an empty string before reaching the clearing
            // service.
            var service = new ReportValueClearingService(workbookClient.FullName, presentationService, updateLocationsService, new ReportCellProvider(), document, queryResultReplacementText??string.Empty);

            // Suspending screen updates around Clear avoids redrawing the sheet for each cleared
            // cell.
            applicationClient.ExecuteWithoutScreenUpdates(() =>
            {
                service.Clear();
            });

            TimingEventSource.Log.EventCompleted(EventType.ClearContent, string.Empty);
        }

        /// <summary>
        /// Checks the workbook before asking it for its active worksheet; the remaining arguments
        /// are validated by the overload it calls.
        /// </summary>
        public static void ClearContent(ISpreadsheetApplicationClient applicationClient, IWorkbookClient workbookClient, Document document, IEnumerable<Location> locations, DocumentManager documentManager)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            ClearContent(applicationClient, workbookClient, workbookClient.GetActiveWorksheetClient(), document, locations, documentManager);
        }

        /// <summary>
        /// Clears the content at the given locations.
        /// </summary>
        /// <param name="applicationClient">The Application Client in use.</param>
        /// <param name="workbookClient">Workbook containing the Report sheet.</param>
        /// <param name="worksheetClient">Active Worksheet Client.</param>
        /// <param name="document">Reporting document from which to clear the content.</param>
        /// <param name="locations">Locations to clear.</param>
        /// <param name="documentManager">Document Manager in use.</param>
        public static void ClearContent(
            ISpreadsheetApplicationClient applicationClient,
            IWorkbookClient workbookClient, 
            IWorksheetClient worksheetClient,
            Document document, 
            IEnumerable<Location> locations, 
            DocumentManager documentManager)
        {
            if (applicationClient == null)
            {
                throw new ArgumentNullException(nameof(applicationClient));
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            // Null and empty lists are rejected alike, with an ArgumentException rather than
            // ArgumentNullException.
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            if (documentManager == null)
            {
                throw new ArgumentNullException(nameof(documentManager));
            }

            IReportPresentationService presentationService = new ReportPresentationService(workbookClient, false, ConfigurationInfo.Instance.IsPresentationBatchingEnabled, ConfigurationInfo.Instance.PresentationBatchCellCount);
            var updateLocationsService = new UpdateLocationsService(workbookClient.LocationManager, documentManager, document);
            var service = new ReportValueClearingService(workbookClient.FullName, presentationService, updateLocationsService, new ReportCellProvider(), document, string.Empty);

            // Only the given locations on the sheet matching the worksheet's id are cleared,
            // without timing events or suspended screen updates.
            service.Clear(document.GetSheet(worksheetClient.GetSheetId()), locations);
        }
    }
}
