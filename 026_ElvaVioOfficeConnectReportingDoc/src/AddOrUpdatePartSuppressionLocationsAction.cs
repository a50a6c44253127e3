/*
 * Replaces the set of suppression cells on the report part at one edit location, as a synchronous
 * action that can be undone. Execute gets or creates the reporting document and sheet, snapshots
 * them, and resolves the edit location into a part, creating the part if needed. It then empties
 * the part's current suppression list: entries that no longer resolve to a cell are deleted from
 * the location manager, and the rest are collected by address. A requested cell that matches a
 * surviving entry reuses that location through a shared cache, while every other cell is created
 * in one batch. The part gets the combined list, and a sheet-changed event is raised only when the
 * set differs; Revert restores the snapshot.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class AddOrUpdatePartSuppressionLocationsAction : ReversibleAction
    {
        private readonly IWorkbookClient workbookClient;
        private readonly IWorksheetClient worksheetClient;
        private readonly DocumentManager documentManager;
        private readonly DateTime reportDate;
        private readonly ReportInstanceInfo instanceInfo;
        private readonly IEnumerable<CellAddress> suppressionLocations;
        private readonly ILocationInfo editLocation;
        private readonly IApplicationSettings applicationSettings;

        // The sheet's report definition as it was before Execute, for Revert.
        private ReportDefinitionSnapshot snapshot;

        public AddOrUpdatePartSuppressionLocationsAction(IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            DocumentManager documentManager, DateTime reportDate, ReportInstanceInfo instanceInfo,
            IEnumerable<CellAddress> suppressionLocations,
            ILocationInfo editLocation, IApplicationSettings applicationSettings)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.worksheetClient = worksheetClient ?? throw new ArgumentNullException(nameof(worksheetClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.reportDate = reportDate;
            this.instanceInfo = instanceInfo ?? throw new ArgumentNullException(nameof(instanceInfo));
            this.suppressionLocations =
                suppressionLocations ?? throw new ArgumentNullException(nameof(suppressionLocations));
            this.editLocation = editLocation ?? throw new ArgumentNullException(nameof(editLocation));
            this.applicationSettings =
                applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
        }

        protected override ActionResult ExecuteInternal()
        {
            var locationManager = workbookClient.LocationManager;

            var document =
                documentManager.GetOrCreateReportingDocument(workbookClient, reportDate, instanceInfo, applicationSettings);
            var sheet = document.GetOrCreateReportingSheet(worksheetClient, documentManager);
            // Snapshot comes before RemoveOrphanedLocations clears the part, so Revert can bring
            // back the old suppressions.
            this.snapshot = ReportDefinitionSnapshot.OfSheets(document, sheet);

            var bookName = workbookClient.FullName;
            var sheetId = sheet.Id;

            var loc =
                locationManager.GetLocation(LocationHelper.GetLocationInfo(bookName, sheet.Id, editLocation), true);
            var part = sheet.GetOrCreateReportPart(loc);

            // One cache serves both the orphan scan and the reuse lookups below, and it is cleared
            // once Execute ends.
            var locationCache = workbookClient.LocationManager.CreateCache();
            // RemoveOrphanedLocations is a lazy iterator. Building the HashSet enumerates it to
            // the end, and that is what runs the orphan removal and clears the part's list. The
            // set also drops duplicate addresses.
            var locationsToChange = new HashSet<CellAddress>(RemoveOrphanedLocations(part, locationCache));

            var newLocations = new List<ILocationInfo>();
            var tLocations = new List<Location>();
            var hasNewLocations = false;
            // Example: the existing valid cells are B2 and C3, and the request is C3 and D4. C3 is
            // reused from the cache, while D4 is queued as new and sets hasNewLocations.
            foreach (var suppressionLocation in this.suppressionLocations)
            {
                if (locationsToChange.Contains(suppressionLocation))
                {
                    tLocations.Add(workbookClient.LocationManager.GetLocation(
                        LocationHelper.GetLocationInfo(bookName, sheetId, suppressionLocation), locationCache));
                }
                else
                {
                    newLocations.Add(LocationHelper.GetLocationInfo(bookName, sheetId,
                        suppressionLocation));
                    hasNewLocations = true;
                }
            }

            // New cells are resolved together in one GetLocations call, with true passed as given.
            if (newLocations.Count > 0)
            {
                tLocations.AddRange(workbookClient.LocationManager.GetLocations(newLocations, true));
            }

            part.Suppressions.AddSuppressionLocations(tLocations);
            // The event fires if any cell was new, or if fewer old cells were kept than existed.
            // Example: old {B2, C3} with request {C3} gives 2 != 1, so it fires. A request of
            // exactly {B2, C3} gives no new cells and 2 == 2, so no event.
            if (hasNewLocations || locationsToChange.Count != tLocations.Count)
            {
                documentManager.OnSheetChanged(this,
                    new ReportDefinitionChangedEventArgs(sheet, document));
            }
            
            locationCache.Clear();

            return ActionResult.Success;
        }

        protected override ActionResult RevertInternal()
        {
            this.snapshot.Restore(documentManager, this);
            return ActionResult.Success;
        }

        /// <summary>
        /// Yields the address of every current suppression location that still resolves to a cell.
        /// Locations that resolve to CellAddress.Empty are removed from the location manager. The
        /// removal and ClearSuppressionLocations run only after the caller has enumerated to the
        /// end. If Suppressions is null or empty, nothing is yielded and nothing is cleared.
        /// </summary>
        private IEnumerable<CellAddress> RemoveOrphanedLocations(ReportPart part, ILocationCache locationCache)
        {
            // A null Suppressions makes the lifted comparison false, so the block is skipped.
            if (part.Suppressions?.SuppressionLocations.Count > 0)
            {
                var orphanLocations = new List<Location>();
                var hasOrphans = false;
                foreach (var locationInfo in part.Suppressions.SuppressionLocations)
                {
                    var location = workbookClient.LocationManager.GetLocation(locationInfo.LocationInfo, locationCache);
                    var cellAddress = LocationHelper.GetCellAddress(location);

                    if (cellAddress == CellAddress.Empty)
                    {
                        orphanLocations.Add(locationInfo);
                        hasOrphans = true;
                    }
                    else
                    {
                        yield return cellAddress;
                    }
                }

                if (hasOrphans)
                {
                    workbookClient.LocationManager.RemoveLocations(orphanLocations);
                }

                // The part is left empty so Execute can refill it with exactly the requested
                // cells.
                part.Suppressions.ClearSuppressionLocations();
            }
        }
    }
}
