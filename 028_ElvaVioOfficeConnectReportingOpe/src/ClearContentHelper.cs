/*
 * Clears report values from a workbook, either for the whole document or for given locations on
 * one sheet. Each async entry point validates its arguments and then builds a
 * ReportPresentationService and an UpdateLocationsService over the workbook and document. It wraps
 * them in a ReportValueClearingOperation and returns the report messages from its ClearAsync call.
 * The whole-document path runs the clearing with screen updates suspended and logs timing events
 * around it. The location path resolves the sheet from the worksheet's id and clears only there.
 * The synchronous overloads block on their async counterparts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public static class ClearContentHelper
    {
        public static IEnumerable<ReportMessage> ClearContent(
            ISpreadsheetApplicationClient applicationClient,
            IWorkbookClient workbookClient,
            Document document,
            IDocumentManager documentManager,
            string queryResultReplacementText)
        {
            return ClearContentHelper.ClearContentAsync(applicationClient, workbookClient, document, documentManager, queryResultReplacementText).GetAwaiter().GetResult();
        }

        public static async Task<IEnumerable<ReportMessage>> ClearContentAsync(
            ISpreadsheetApplicationClientAsync applicationClient,
            IWorkbookClientAsync workbookClient,
            Document document,
            IDocumentManager documentManager,
            string queryResultReplacementText)
        {
            // The start event fires before the guards, so it is logged even for calls that then
            // throw or return early. Only a run that reaches the end logs the matching completion
            // event.
            TimingEventSource.Log.EventStarted(EventType.CalculateQueriesInCamera, string.Empty);

            // Guards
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

            // A document with no report definition has nothing to clear, and the method returns an
            // empty message list.
            if (document.GetDefinition<ReportDocumentDefinition>() == null)
            {
                return Array.Empty<ReportMessage>();
            }

            // Batching on or off and the cell count per batch come from the global configuration.
            var reportPresentationService = new ReportPresentationService(workbookClient, false, ConfigurationInfo.Instance.IsPresentationBatchingEnabled, ConfigurationInfo.Instance.PresentationBatchCellCount);
            var locationsRefresh = new UpdateLocationsService(workbookClient.LocationManagerAsync, documentManager, document);

            var workbookName = await workbookClient.GetNameAsync().ConfigureAwait(false);
            // A null replacement text is turned into an empty string before it reaches the
            // operation.
            var service = new ReportValueClearingOperation(workbookName, reportPresentationService, locationsRefresh, new ReportCellProvider(), document, queryResultReplacementText ?? string.Empty);

            // Starts empty so the method has a defined result even if the delegate never assigns
            // it.
            IEnumerable<ReportMessage> reportMessages = Array.Empty<ReportMessage>();
            await applicationClient.ExecuteWithoutScreenUpdatesAsync(async () =>
            {
                // ToListAsync drains the async stream inside the delegate, so every clearing step
                // runs while screen updates are off.
                reportMessages = await service.ClearAsync().ToListAsync().ConfigureAwait(false);
            }).ConfigureAwait(false);

            TimingEventSource.Log.EventCompleted(EventType.CalculateQueriesInCamera, string.Empty);

            return reportMessages;
        }

        public static IEnumerable<ReportMessage> ClearContent(
            ISpreadsheetApplicationClient applicationClient,
            IWorkbookClient workbookClient,
            Document document,
            IEnumerable<Location> locations,
            IDocumentManager documentManager)
        {
            // Only applicationClient is checked here; the async overload checks the other
            // arguments.
            Throw.IfNull(applicationClient, nameof(applicationClient));

            return ClearContentHelper.ClearContentAsync(applicationClient, workbookClient, document, locations, documentManager).GetAwaiter().GetResult();
        }

        public static async Task<IEnumerable<ReportMessage>> ClearContentAsync(
            ISpreadsheetApplicationClientAsync applicationClient,
            IWorkbookClientAsync workbookClient,
            Document document,
            IEnumerable<Location> locations,
            IDocumentManager documentManager)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            // The active worksheet at call time decides which sheet the locations are cleared on.
            var worksheetClient = await workbookClient.GetActiveWorksheetClientAsync().ConfigureAwait(false);
            return await ClearContentHelper.ClearContentAsync(applicationClient, workbookClient, worksheetClient, document, locations, documentManager).ConfigureAwait(false);
        }

        public static IEnumerable<ReportMessage> ClearContent(
            ISpreadsheetApplicationClient applicationClient,
            IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            Document document,
            IEnumerable<Location> locations,
            IDocumentManager documentManager)
        {
            Throw.IfNull(applicationClient, nameof(applicationClient));

            return ClearContentHelper.ClearContentAsync(applicationClient, workbookClient, worksheetClient, document, locations, documentManager).GetAwaiter().GetResult();
        }

        public static async Task<IEnumerable<ReportMessage>> ClearContentAsync(
            ISpreadsheetApplicationClientAsync applicationClient,
            IWorkbookClientAsync workbookClient,
            IWorksheetClientAsync worksheetClient,
            Document document,
            IEnumerable<Location> locations,
            IDocumentManager documentManager)
        {
            // Guards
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

            // Unlike the whole-document path, this path needs at least one location.
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            if (documentManager == null)
            {
                throw new ArgumentNullException(nameof(documentManager));
            }

            // Workspace
            var reportPresentationService = new ReportPresentationService(workbookClient, false, ConfigurationInfo.Instance.IsPresentationBatchingEnabled, ConfigurationInfo.Instance.PresentationBatchCellCount);
            var locationsRefresh = new UpdateLocationsService(workbookClient.LocationManagerAsync, documentManager, document);
            var workbookName = await workbookClient.GetNameAsync().ConfigureAwait(false);
            // An empty replacement text is passed here, with no caller-supplied value.
            var service = new ReportValueClearingOperation(workbookName, reportPresentationService, locationsRefresh, new ReportCellProvider(), document, string.Empty);
            // The sheet id is read from the worksheet and looked up in the document, and that
            // sheet is cleared at the given locations. This path neither suspends screen updates
            // nor logs timing events.
            return await service.ClearAsync(await document.GetSheetAsync(await worksheetClient.GetSheetIdAsync().ConfigureAwait(false)).ConfigureAwait(false), locations).ConfigureAwait(false);
        }
    }
}
