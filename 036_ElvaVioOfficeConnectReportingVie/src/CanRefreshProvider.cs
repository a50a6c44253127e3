/*
 * Decides whether a refresh may start for a workbook at several scopes: selected range, selected
 * sheets, active sheet, a set of locations or given sheet ids. Every scope goes through
 * CanRefreshSheets, which needs a logged-in session, a reporting workbook with no refresh tracked
 * for it, a valid data session and a document, and then at least one unprotected sheet whose
 * report sheet definition has parts. The range and location checks also require that some location
 * maps to a report part with criteria. The refresh tracker is only queried here.
 */
using System;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Operations;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class CanRefreshProvider : ICanRefreshProvider
    {
        /// <summary>
        /// Keyed by workbook Identity; a tracked workbook fails every check while it stays tracked.
        /// </summary>
        private readonly ConcurrentTracker<Identity, System.Threading.CancellationTokenSource> workbooksCurrentlyRefreshed;
        private readonly ApplicationSession applicationSession;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly ILocationManager locationManager;

        public CanRefreshProvider(
            ConcurrentTracker<Identity, System.Threading.CancellationTokenSource> workbooksCurrentlyRefreshed,
            ApplicationSession applicationSession,
            ISpreadsheetApplicationClient applicationClient,
            ILocationManager locationManager)
        {
            this.workbooksCurrentlyRefreshed =
                Throw.IfNull(workbooksCurrentlyRefreshed, nameof(workbooksCurrentlyRefreshed));
            this.applicationSession = Throw.IfNull(applicationSession, nameof(applicationSession));
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.locationManager = Throw.IfNull(locationManager, nameof(locationManager));
        }

        /// <summary>
        /// Needs the active sheet to pass the sheet check, a selection made only of rows or only of
        /// columns, and at least one selected location that hits a part with criteria.
        /// </summary>
        public bool CanRefreshSelectedRange(IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));

            var worksheetClient = workbookClient.GetActiveWorksheetClient();

            if (!CanRefreshSheets(workbookClient, new[] { worksheetClient }))
            {
                return false;
            }

            var selectedLocations = applicationClient.LocationProvider.GetSelectedLocations();

            if (!AreOnlyRowsOrColumnsSelected(selectedLocations))
            {
                return false;
            }

            var document = applicationSession.DocumentManager.GetDocument(workbookClient);

            if (document == null)
            {
                return false;
            }

            var locations = locationManager.GetLocations(selectedLocations);

            // Looks the locations up only in the active sheet's definition.
            return HasParts(locations, workbookClient.FullName, worksheetClient.GetSheetId(), document);
        }

        public bool CanRefreshSelectedSheets(IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));

            // Deferred: one client lookup per selected sheet name; null clients are skipped in
            // HasEditableReportingSheets.
            var worksheetClients = workbookClient.SelectedSheetNames
                .Select(n => workbookClient.GetWorksheetClient(n));

            return CanRefreshSheets(workbookClient, worksheetClients);
        }

        public bool CanRefreshActiveSheet(IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));

            var activeWorksheet = workbookClient.GetActiveWorksheetClient();
            return CanRefreshSheets(workbookClient, new[] { activeWorksheet });
        }

        public bool CanRefreshLocations(IWorkbookClient workbookClient, System.Collections.Generic.IEnumerable<Location> locations)
        {
            Throw.IfNull(workbookClient, "workbookClient");
            Throw.IfNull(locations, "locations");

            // ignore the undefined/reserved sheetGuid(0000-0000)
            locations = locations.Where(l => LocationHelper.GetSheetInfo(l).SheetKey != Guid.Empty);

            var reportScope = ReportScopeBuilder.CreateReportScope(locations);

            // A scope with neither rows nor columns cannot be refreshed.
            if (!reportScope.HasRows && !reportScope.HasColumns)
            {
                return false;
            }

            // Every sheet in the scope goes through the sheet check, and the parts check is made
            // per sheet group.
            return CanRefreshSheets(workbookClient, reportScope.SheetIds) && LocationsHaveAtLeastOneReportPart(workbookClient, locations);
        }

        public bool CanRefreshSheets(IWorkbookClient workbookClient, System.Collections.Generic.IEnumerable<Guid> sheetIds)
        {
            var worksheetClients = sheetIds
                .Select(id => applicationClient.GetWorksheetClient(workbookClient.FullName, id));

            return CanRefreshSheets(workbookClient, worksheetClients);
        }

        public bool CanRefreshSheets(
            IWorkbookClient workbookClient,
            System.Collections.Generic.IEnumerable<IWorksheetClient> worksheetClients)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));

            // The workbook gate runs first, so no document lookup or sheet scan happens for a
            // workbook that is logged out, not reporting or already refreshing.
            if (!CanRefreshWorkbook(workbookClient))
            {
                return false;
            }

            var document = applicationSession.DocumentManager.GetDocument(workbookClient);

            if (document == null)
            {
                return false;
            }

            return HasEditableReportingSheets(worksheetClients, document);
        }

        private bool LocationsHaveAtLeastOneReportPart(IWorkbookClient workbookClient, System.Collections.Generic.IEnumerable<Location> locations)
        {
            // The document is fetched by document id here, not through the workbook client.
            var document = applicationSession.DocumentManager.GetDocument(workbookClient.GetDocumentId());

            var bookName = workbookClient.FullName;

            // Grouping by sheet key checks each group against its own sheet's definition; the
            // first group with a criteria part returns true.
            var locationGroups = locations.GroupBy(l => LocationHelper.GetSheetInfo(l).SheetKey);

            foreach (var locationGroup in locationGroups)
            {
                if (HasParts(locationGroup, bookName, locationGroup.Key, document))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool AreOnlyRowsOrColumnsSelected(
            System.Collections.Generic.IEnumerable<ILocationInfo> selectedLocations)
        {
            // Null or empty selection means nothing to refresh.
            if (selectedLocations.IsNullOrEmpty())
            {
                return false;
            }

            // The first selection's type decides the kind, and all the others must match it.
            // Example: two row selections pass; a row plus a column fails; a cell selection fails
            // at once.
            var firstLocationIdentity = selectedLocations.First().TargetIdentity;
            if (firstLocationIdentity != LocationInfo.RowLocationInfoIdentity
                    && firstLocationIdentity != LocationInfo.ColumnLocationInfoIdentity)
            {
                return false;
            }

            return selectedLocations.All(location => location.TargetIdentity == firstLocationIdentity);
        }

        private bool HasParts(System.Collections.Generic.IEnumerable<Location> locations, string bookName, Guid sheetId, Document document)
        {
            var reportSheetDefinition =
                document.GetReportSheetDefinition(applicationClient.GetWorksheetClient(bookName, sheetId));

            if (reportSheetDefinition == null)
            {
                return false;
            }

            // Null locations are skipped, and a location without a part, or whose part has no
            // criteria, does not count.
            return locations.Where(l => l != null).Select(l => reportSheetDefinition.GetPart(l)).Any(p => p?.HasCriteria ?? false);
        }

        private bool CanRefreshWorkbook(IWorkbookClient workbookClient)
        {
            if (!applicationSession.IsLoggedIn)
            {
                return false;
            }

            if (!workbookClient.IsReportingWorkbook)
            {
                return false;
            }

            if (IsRefreshInProgress(workbookClient))
            {
                return false;
            }

            // Reached only when no refresh is tracked for the workbook.
            var dataSession = applicationSession.GetDataSession(workbookClient.Identity);

            if (!dataSession.IsValid)
            {
                return false;
            }

            return applicationSession.DocumentManager.GetDocument(workbookClient) != null;
        }

        private bool IsRefreshInProgress(IWorkbookClient workbookClient)
        {
            return workbooksCurrentlyRefreshed.IsTracked(workbookClient.Identity);
        }

        private static bool HasEditableReportingSheets(System.Collections.Generic.IEnumerable<IWorksheetClient> worksheetClients, Document document)
        {
            // For a null client, c?.IsProtected == false is false, so null and protected sheets
            // are both skipped; the first definition with parts ends the scan.
            return worksheetClients
                .Where(c => c?.IsProtected == false)
                .Select(c => c.GetSheetId())
                .Select(document.GetReportSheetDefinition)
                .Any(d => d?.HasParts == true);
        }
    }
}
