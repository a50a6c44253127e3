/*
 * Provides the shared machinery for reversible actions that change report groups on spreadsheet
 * sheets. A subclass implements UpdateGroup and drives it through UpdateGroups, which snapshots
 * the report definitions first and removes groups left without parts. AddParts inserts one row or
 * column for each enabled unassigned element set next to a group's last location, and creates
 * report parts there whose criteria combine the set with the group's secondary elements. It then
 * copies cell parts from the group's last part onto the new locations. The lists of added and
 * removed locations, updated sheets and snapshots are the state RevertInternal uses to undo the
 * sheet changes and restore the definitions, after which it clears them; ResultsHelper reports
 * each added set's criteria and current location whenever Results is read.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Subclasses decide in UpdateGroup what happens to each group, while the base class records
    /// every location and sheet it touches so RevertInternal can undo them.
    /// </summary>
    public abstract class ReportGroupsAction : ReversibleAction
    {
        /// <summary>
        /// Filled only through AddUpdatedSheet and emptied by RevertInternal.
        /// </summary>
        private readonly List<Sheet> updatedSheets = new List<Sheet>();
        /// <summary>
        /// Filled by AddParts after the rows or columns are inserted; RevertInternal deletes these
        /// rows or columns again.
        /// </summary>
        private readonly List<Location> locationsAdded = new List<Location>();
        /// <summary>
        /// Filled by subclasses through AddRemovedLocations; RevertInternal inserts one row or
        /// column back for each entry.
        /// </summary>
        private readonly List<Location> locationsRemoved = new List<Location>();
        /// <summary>
        /// Step sizes GetNextRowOrColumn adds to a non-zero row or column.
        /// </summary>
        private const int AdjustForSortingRowValue = 1;
        private const int AdjustForSortingColumnValue = 1;
        /// <summary>
        /// Used for every element set added to new criteria and for reading the secondary elements
        /// from an existing part.
        /// </summary>
        private readonly DataInstance dataInstance;

        // The report definitions as they were before Execute changed the groups, for Revert: the
        // first one also holds the document's definition.
        private readonly List<ReportDefinitionSnapshot> snapshots = new List<ReportDefinitionSnapshot>();

        /// <summary>
        /// Returning true counts as a change in UpdateGroups.
        /// </summary>
        protected abstract bool UpdateGroup(ReportDocumentDefinition documentDefinition, WorksheetClientInfo worksheetClientInfo, ReportGroupInfo groupInfo);

        public IEnumerable<Location> LocationsAdded => locationsAdded;

        public IEnumerable<Location> LocationsRemoved => locationsRemoved;

        protected Document Document { get; }
        
        protected string BookName { get; }

        public IWorkbookClient WorkbookClient { get; }
        
        protected ISpreadsheetApplicationClient ApplicationClient { get; }
        
        protected IReportElementResultProvider ElementResultProvider { get; }

        protected ResultsHelper ResultsUtility { get; }

        internal CopyCellPartsHelper CopyCellPartsHelper { get; }

        public IEnumerable<Sheet> UpdatedSheets => updatedSheets;
        
        /// <summary>
        /// Rebuilt from ResultsUtility on every read, so locations reflect the location manager at
        /// that moment.
        /// </summary>
        public IEnumerable<ApplyResultInfo> Results => ResultsUtility.GetApplyResults();

        protected ReportGroupsAction(
            Document document,
            ISpreadsheetApplicationClient applicationClient,
            IWorkbookClient workbookClient,
            DataInstance dataInstance,
            IReportElementResultProvider elementResultProvider) {
            // All five dependencies are required; a null one fails construction at once.
            Document = document ?? throw new ArgumentNullException(nameof(document));
            ApplicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            WorkbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            ElementResultProvider = elementResultProvider ?? throw new ArgumentNullException(nameof(elementResultProvider));

            // Read once here; every location info built later by this action uses this name.
            BookName = WorkbookClient.FullName;
            
            // Both helpers share the workbook's location manager with this action.
            ResultsUtility = new ResultsHelper(this.BookName, dataInstance, WorkbookClient.LocationManager);
            CopyCellPartsHelper = new CopyCellPartsHelper(WorkbookClient.LocationManager, this.BookName);
        }

        protected override ActionResult RevertInternal() {
            // The rows or columns that Execute added are deleted with their locations, those it
            // deleted are inserted again with their locations, and the report definitions come
            // back as they were.
            foreach (var sheetLocations in locationsAdded.GroupBy(l => LocationHelper.GetSheetInfo(l).SheetKey)) {
                // WorksheetClient is null when neither client finds the sheet, and then no rows or
                // columns are deleted, but the locations are still dropped from the manager below.
                GetWorksheetClientInfo(sheetLocations.Key).WorksheetClient?.Delete(sheetLocations.Select(l => l.LocationInfo));
            }

            // Done after the deletion so the manager no longer tracks the rows or columns that
            // were removed from the sheet.
            WorkbookClient.LocationManager.RemoveLocations(locationsAdded);

            foreach (var sheetLocations in locationsRemoved.GroupBy(l => LocationHelper.GetSheetInfo(l).SheetKey)) {
                IWorksheetClient worksheetClient = GetWorksheetClientInfo(sheetLocations.Key).WorksheetClient;
                // Ascending order matters when it follows sheet position: after rows 3 and 5 were
                // removed, inserting at 3 and then at 5 rebuilds both, while inserting at 5 first
                // would put the second row one place too low.
                foreach (Location location in sheetLocations.OrderBy(l => l)) {
                    worksheetClient?.InsertRowsOrColumns(location.LocationInfo, 1, false);
                }
            }

            // Recreated only after all insertions, so each location refers to a row or column that
            // exists again.
            WorkbookClient.LocationManager.CreateLocations(locationsRemoved.Select(l => l.LocationInfo));

            // Snapshots are restored in the order UpdateGroups took them.
            foreach (ReportDefinitionSnapshot snapshot in snapshots) {
                snapshot.Restore(null, this);
            }

            // Emptying all lists leaves the action with no recorded changes, so a later Execute
            // starts from scratch.
            snapshots.Clear();
            locationsAdded.Clear();
            locationsRemoved.Clear();
            updatedSheets.Clear();
            return ActionResult.Success;
        }

        /// <summary>
        /// Callers pass the locations of rows or columns they deleted; RevertInternal reinserts one
        /// row or column for each.
        /// </summary>
        protected void AddRemovedLocations(IEnumerable<Location> locations) {
            locationsRemoved.AddRange(locations);
        }

        protected void AddUpdatedSheet(Sheet sheet) {
            updatedSheets.Add(sheet);
        }

        /// <summary>
        /// Snapshots the definitions, lets the subclass update each group, and removes any group
        /// that ends up with no parts; returns true if at least one group changed or was removed.
        /// </summary>
        protected bool UpdateGroups(
            ReportDocumentDefinition documentDefinition,
            IEnumerable<ReportGroupInfo> groupInfos,
            WorksheetClientInfo worksheetClientInfo) {
            if (documentDefinition == null) {
                throw new ArgumentNullException(nameof(documentDefinition));
            }

            if (groupInfos == null) {
                throw new ArgumentNullException(nameof(groupInfos));
            }

            if (worksheetClientInfo == null) {
                throw new ArgumentNullException(nameof(worksheetClientInfo));
            }

            var sheets = groupInfos.Select(g => g.Sheet).ToArray();
            // Only the first call snapshots the document definition with the sheets; later calls
            // snapshot only their sheets, so three calls give one document snapshot and two sheet
            // snapshots.
            snapshots.Add(snapshots.Count == 0 ? ReportDefinitionSnapshot.OfDocument(Document, sheets) : ReportDefinitionSnapshot.OfSheets(Document, sheets));

            bool updated = false;
            foreach(ReportGroupInfo groupInfo in groupInfos) {
                bool groupParts = UpdateGroup(documentDefinition, worksheetClientInfo, groupInfo);

                bool removedCandidate = false;
                // A group still registered on the sheet but left without parts is removed; the
                // GetGroup check skips a group that is no longer on the sheet.
                if (groupInfo.SheetDefinition.GetGroup(groupInfo.Group.Id) != null && !groupInfo.Group.Parts.Any()) {
                    groupInfo.SheetDefinition.RemoveGroup(documentDefinition, groupInfo.Sheet, groupInfo.Group);
                    removedCandidate = true;
                }

                // The loop never stops early, so every group is processed even after a change is
                // found.
                if (groupParts || removedCandidate) {
                    updated = true;
                }
            }

            return updated;
        }

        /// <summary>
        /// Resolves each part's location again through the location manager and replaces it where
        /// the cell address has moved; returns true if any part was changed.
        /// </summary>
        protected bool UpdateLocations(WorksheetClientInfo worksheetClientInfo, ReportGroupInfo groupInfo) {
            if (worksheetClientInfo == null) {
                throw new ArgumentNullException(nameof(worksheetClientInfo));
            }

            if (groupInfo == null) {
                throw new ArgumentNullException(nameof(groupInfo));
            }

            bool locationsChanged = false;
            ILocationCache cache = WorkbookClient.LocationManager.CreateCache();
            foreach (Part part in groupInfo.Group.Parts) {
                Location updatedLocation = WorkbookClient.LocationManager.GetLocation(
                    LocationHelper.GetLocationInfo(BookName, worksheetClientInfo.SheetInfo, part.Location.LocationInfo),
                    cache);

                bool updatedIsAChartLocation = updatedLocation is ChartLocation;
                // Chart locations are never written back, and a part keeps its location when the
                // resolved cell address is the same.
                if (!updatedIsAChartLocation && LocationHelper.GetCellAddress(part.Location) != LocationHelper.GetCellAddress(updatedLocation)) {
                    part.Location = updatedLocation;
                    locationsChanged = true;
                }
            }

            // The cache only serves this lookup loop and is emptied once it ends.
            if (cache != null) {
                cache.Clear();
            }

            return locationsChanged;
        }

        protected static ReportElementNode GetParentNode(ReportGroupInfo groupInfo, IReportElementResultProvider reportElementResultProvider) {
            if(groupInfo == null) {
                throw new ArgumentNullException(nameof(groupInfo));
            }
            if(reportElementResultProvider == null) {
                throw new ArgumentNullException(nameof(reportElementResultProvider));
            }

            // Single throws when the group has no primary entity identity or more than one.
            EntityIdentity primaryEntityIdentity = groupInfo.Group.PrimaryEntityIdentities.Single();
            return reportElementResultProvider.GetNode(primaryEntityIdentity);
        }

        /// <summary>
        /// Inserts one row or column per unassigned set that has an enabled element, creates a part
        /// at each, copies cell parts from the group's last part, and records the new locations for
        /// revert; returns false when nothing was inserted.
        /// </summary>
        protected bool AddParts(WorksheetClientInfo worksheetClientInfo, ReportGroupInfo groupInfo, Location lastLocation, Func<ReportElementIdentity, bool> isEnabled) {
            if(worksheetClientInfo == null) {
                throw new ArgumentNullException(nameof(worksheetClientInfo));
            }
            if(groupInfo == null) {
                throw new ArgumentNullException(nameof(groupInfo));
            }
            if(lastLocation== null) {
                throw new ArgumentNullException(nameof(lastLocation));
            }

            // Skip first new element
            ILocationInfo insertLocation = LocationHelper.GetLocationInfo(BookName, groupInfo.Sheet.Id, LocationHelper.GetCellAddress(lastLocation.LocationInfo));
            
            // Insert the new row/columns
            List<CreateLocationArguments<PrimaryElementSet>> items = new List<CreateLocationArguments<PrimaryElementSet>>();
            // Counts only enabled sets, so the first enabled set gets lastLocation's address and
            // each following one moves one step further.
            int index = 0;
            foreach(PrimaryElementSet set in groupInfo.Group.UnassignedSets) {
                // A set is taken when at least one of its elements is enabled.
                if (set.Any(e => isEnabled.Invoke(e))) {
                    // The set is recorded for Results as soon as it is chosen, before the sheet is
                    // changed.
                    ResultsUtility.AddSet(groupInfo.Group, set, worksheetClientInfo.SheetInfo.SheetKey);

                    // skip first new element
                    if (index++ > 0) {
                        // With lastLocation at row 10 and three enabled sets, the parts go to rows
                        // 10, 11 and 12.
                        insertLocation = GetNextRowOrColumn(groupInfo.Sheet.Id, insertLocation);
                    }

                    items.Add(new CreateLocationArguments<PrimaryElementSet>(insertLocation, set));
                }                
            }

            // With no enabled set, the sheet and the location lists stay unchanged.
            if (items.Count == 0) {
                return false;
            }

            try {
                // All rows or columns are inserted in one call at lastLocation, as many as there
                // are new parts.
                bool inserted = worksheetClientInfo.WorksheetClient.InsertRowsOrColumns(lastLocation.LocationInfo, items.Count, true);
                if (!inserted) {
                    return false;
                }            
            }
                catch (COMException) {
                Logger.WriteError("Error adding part");
                return false;
            }

            // The first new location's identity is passed so the manager can update the locations
            // the insertion shifted.
            OnLocationsChanged(worksheetClientInfo, items[0].LocationInfo.Identity);

            // Add parts
            IEnumerable<Location> locations = AddParts(groupInfo, items);

            // Clone last part
            Location lastReferenceLocation = GetLastLocation(groupInfo, worksheetClientInfo.SheetInfo);

            // The reference location is taken after the new parts are added, as the greatest
            // location of the whole group; when the rows are inserted above the old last part,
            // that part is still the greatest.
            CopyCellPartsHelper.CopyCellParts(
                groupInfo.Sheet.Id,
                groupInfo.SheetDefinition,
                locations,
                groupInfo.SheetDefinition.GetCellParts(lastReferenceLocation));

            // Update results
            locationsAdded.AddRange(locations);

            return items.Count > 0;
        }

        /// <summary>
        /// Creates a part for each new location, whose criteria hold the set's identities followed
        /// by the group's secondary identities, and returns the locations in the order the manager
        /// returns them.
        /// </summary>
        private List<Location> AddParts(ReportGroupInfo groupInfo, IEnumerable<CreateLocationArguments<PrimaryElementSet>> sets) {
            if (groupInfo == null) {
                throw new ArgumentNullException(nameof(groupInfo));
            }

            if (sets == null) {
                throw new ArgumentNullException(nameof(sets));
            }

            IEnumerable<ReportElementIdentity> secondaryIdentities = GetSecondaryElements(groupInfo, dataInstance);

            List<Location> locations = new List<Location>();
            // Keys are cell addresses; ToDictionary throws if two arguments share an address,
            // which the one-step spacing in AddParts avoids.
            Dictionary<CellAddress, PrimaryElementSet> allSets = sets.ToDictionary(
                k => LocationHelper.GetCellAddress(k.LocationInfo),
                v => v.CorrelationId);

            foreach (Location location in WorkbookClient.LocationManager.GetLocations(sets.Select(s => s.LocationInfo), true)) {

                // Add new part for new element
                ReportCriteria criteria = new ReportCriteria();
                ReportElementSet primarySet = criteria.AddElementSet(dataInstance);
                // The resolved location is matched back to its set through its cell address.
                PrimaryElementSet primarySetIdentity = allSets[LocationHelper.GetCellAddress(location)];
                foreach (ReportElementIdentity primaryIdentity in primarySetIdentity) {
                    primarySet.AddElementIdentity(primaryIdentity);
                }

                foreach (ReportElementIdentity secondaryIdentity in secondaryIdentities) {
                    primarySet.AddElementIdentity(secondaryIdentity);
                }

                // When SheetDefinition is null, the group gets a null sheet part for this set.
                groupInfo.Group.AddPart(primarySetIdentity, groupInfo.SheetDefinition?.AddPart(location, criteria));
                locations.Add(location);
            }

            return locations;
        }

        /// <summary>
        /// Returns true when adding the given number of rows (or columns) would pass the sheet
        /// maximum, or the sheet's used range has no free row or column left in the other
        /// direction.
        /// </summary>
        protected static bool SheetLimitsExceeded(ILocationInfo lastLocation, IWorksheetClient worksheetClient, int numberOfElementsAdded) {
            if (worksheetClient == null) {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            if(lastLocation == null) {
                throw new ArgumentNullException(nameof(lastLocation));
            }

            // A negative count is never over the limit; zero still runs the checks.
            if (numberOfElementsAdded < 0) {
                return false;
            }

            CellAddress address = LocationHelper.GetCellAddress(lastLocation);
            // With a maximum of 100 rows, a row address of 98 and 3 new elements, 98 + 3 = 101
            // exceeds the limit.
            if (address.IsRow) {
                if (address.Row + numberOfElementsAdded > worksheetClient.MaximumNumberOfRows) {
                    return true;
                }

                if (worksheetClient.LastUsedRow + numberOfElementsAdded > worksheetClient.MaximumNumberOfRows) {
                    return true;
                }

                if (worksheetClient.LastUsedColumn + 1 > worksheetClient.MaximumNumberOfColumns) {
                    return true;
                }

                return false;
            }
            else {
                if (address.Column + numberOfElementsAdded > worksheetClient.MaximumNumberOfColumns) {
                    return true;
                }

                if (worksheetClient.LastUsedColumn + numberOfElementsAdded > worksheetClient.MaximumNumberOfColumns) {
                    return true;
                }

                if (worksheetClient.LastUsedRow + 1 > worksheetClient.MaximumNumberOfRows) {
                    return true;
                }
                return false;
            }

        }

        /// <summary>
        /// Moves a row address down one row or a column address right one column; a zero row or
        /// column stays zero, so row 5 in column 0 becomes row 6 in column 0.
        /// </summary>
        protected ILocationInfo GetNextRowOrColumn(Guid sheetId, ILocationInfo location) {
            if (location == null) {
                throw new ArgumentNullException(nameof(location));
            }

            CellAddress address = LocationHelper.GetCellAddress(location);

            //Add AdjustForSortingValue since rows are added above the current location
            CellAddress nextRowAddress = new CellAddress(
                address.Row == 0 ? 0 : address.Row + AdjustForSortingRowValue, 
                address.Column == 0 ? 0 : address.Column + AdjustForSortingColumnValue);

            return LocationHelper.GetLocationInfo(BookName, sheetId, nextRowAddress);
        }

        protected static IEnumerable<ReportElementIdentity> GetChildElementIdentities(ReportElementNode node) {
            if (node == null) {
                throw new ArgumentNullException(nameof(node));
            }

            // Using a local iterator makes the null check run when the method is called instead of
            // when the result is first enumerated.
            return GetDisplayedChildIdentities();

            IEnumerable<ReportElementIdentity> GetDisplayedChildIdentities() {
                // Children marked NotForDisplay are skipped, as are children whose value is not a
                // ReportElement.
                foreach (ReportElementNode child in node.Children.Where(c => !c.Value.NotForDisplay)) {
                    ReportElement element = child.Value as ReportElement;
                    if (element == null) {
                        continue;
                    }

                    yield return element.Id;
                }
            }
        }

        protected WorksheetClientInfo GetWorksheetClientInfo(Guid sheetId) {
            // The application client is asked first, the workbook client only if it returns null;
            // the result may still hold a null client and a null sheet name.
            IWorksheetClient worksheetClient = ApplicationClient.GetWorksheetClient(BookName, sheetId) ?? WorkbookClient.GetWorksheetClient(sheetId);
            string sheetName = worksheetClient?.SheetName;
            return new WorksheetClientInfo {
                SheetInfo = new SheetInfo(sheetId, sheetName),
                WorksheetClient = worksheetClient,
            };
        }

        /// <summary>
        /// Takes the identities in the criteria of the part for the group's first assigned set,
        /// minus that set's own identities; a group with no assigned set gives none.
        /// </summary>
        private static IEnumerable<ReportElementIdentity> GetSecondaryElements(ReportGroupInfo groupInfo, DataInstance dataInstance) {
            PrimaryElementSet primarySet = groupInfo.Group.AssignedElementSets.FirstOrDefault();
            if (primarySet == null) {
                return Enumerable.Empty<ReportElementIdentity>();
            }

            ReportPart part = groupInfo.Group.GetPart(primarySet);
            // Except also drops duplicate identities from the result.
            return part.Criteria.GetElementIdentities(dataInstance).Except(primarySet);
        }

        /// <summary>
        /// Lets the location manager update its locations for the given sheet after rows or columns
        /// were inserted.
        /// </summary>
        protected void OnLocationsChanged(WorksheetClientInfo worksheetClientInfo, LocationInfoIdentity locationInfoIdentity) {
            if (worksheetClientInfo == null) {
                throw new ArgumentNullException(nameof(worksheetClientInfo));
            }

            WorkbookClient.LocationManager.OnLocationsChanged(
                locationInfoIdentity,
                BookName,
                worksheetClientInfo.SheetInfo.SheetName);
        }

        /// <summary>
        /// Max relies on Location's own ordering to pick the group's last part location.
        /// </summary>
        protected Location GetLastLocation(ReportGroupInfo groupInfo, SheetInfo sheetInfo) {
            if (groupInfo == null) {
                throw new ArgumentNullException(nameof(groupInfo));
            }

            return WorkbookClient.LocationManager
                .GetLocations(groupInfo.Group.Parts.Select(p => LocationHelper.GetLocationInfo(BookName, sheetInfo, p.Location.LocationInfo)))
                .Max();
        }

        /// <summary>
        /// Pairs a sheet's id and name with its worksheet client, which can be null.
        /// </summary>
        protected class WorksheetClientInfo {
            public SheetInfo SheetInfo { get; set; }
            public IWorksheetClient WorksheetClient { get; set; }
        }

        /// <summary>
        /// Keeps each set AddParts chose, with its group and sheet, and turns them into apply
        /// results on demand.
        /// </summary>
        protected class ResultsHelper {
            private readonly string bookName;
            private readonly DataInstance instance;
            /// <summary>
            /// Entries are only ever added, so every call to GetApplyResults reports all sets
            /// recorded so far.
            /// </summary>
            private readonly List<(ReportGroup group, PrimaryElementSet set, Guid sheetId)> addedSets = new List<(ReportGroup group, PrimaryElementSet set, Guid sheetId)>();
            private readonly ILocationManager locationManager;

            public ResultsHelper(
                string bookName,
                DataInstance instance,
                ILocationManager locationManager) {
                this.bookName = bookName ?? throw new ArgumentNullException(nameof(bookName));
                this.instance = instance;
                this.locationManager = locationManager;
            }

            public void AddSet(ReportGroup group, PrimaryElementSet set, Guid sheetId) {
                addedSets.Add((group, set, sheetId));
            }

            public IEnumerable<ApplyResultInfo> GetApplyResults() {
                List<ApplyResultInfo> result = new List<ApplyResultInfo>();

                ILocationCache cache = locationManager.CreateCache();

                try {

                    // Each recorded set gives one result, in the order the sets were added.
                    foreach ((ReportGroup group, PrimaryElementSet set, Guid sheetId) in addedSets) {
                        // Find associate group member
                        ReportCriteria criteria = new ReportCriteria();
                        ReportElementSet elementSet = criteria.AddElementSet(instance);

                        foreach (ReportElementIdentity identity in set) {
                            elementSet.AddElementIdentity(identity);
                        }

                        ILocationInfo locationInfo = group.GetPart(set).Location.LocationInfo;
                        // The part's current location is looked up through the manager; if none is
                        // found, the location stored on the part is used.
                        result.Add(new ApplyResultInfo {
                            Criteria = criteria,
                            Location = locationManager.GetLocation(LocationHelper.GetLocationInfo(bookName, sheetId, locationInfo), cache) ?? group.GetPart(set).Location
                        });
                    }

                }
                finally {
                    // Runs even when a lookup throws, so the cache is always emptied.
                    cache?.Clear();
                }

                return result;
            }
        }
    }
}
