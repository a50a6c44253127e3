/*
 * Reorders report parts to follow rows or columns that the worksheet sorts, and can undo that
 * reordering. The constructor keeps the book name, the sheet id and name, and the location
 * manager. ExecuteInternal asks the worksheet client to sort the ranges, then SortParts moves
 * parts, suppression locations and cell-part locations in the report sheet definition to match.
 * RevertInternal builds inverse ranges from the ones a successful ExecuteInternal stored and runs
 * them through the same sort and SortParts path, so it relies on that call having come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class SortPartsAction<T> : ReversibleAction where T : IEquatable<T>
    {
        private readonly IWorksheetClient worksheetClient;

        private readonly RowColumnRangeCollection<T> ranges;

        private readonly ReportSheetDefinition reportSheetDefinition;

        private readonly string bookName;

        private readonly SheetInfo sheetInfo;

        private readonly ILocationManager locationManager;

        /// <summary>
        /// Ids of ranges in which at least one part moved; SortParts fills it and RevertInternal
        /// empties it.
        /// </summary>
        private readonly List<T> sortedRanges = new List<T>();

        public IEnumerable<T> SortedRanges => sortedRanges;

        // The ranges that Execute sorted, for Revert.
        private RowColumnRangeCollection<T> executedRanges;

        public SortPartsAction(
            IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            ReportSheetDefinition reportSheetDefinition,
            RowColumnRangeCollection<T> ranges)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            this.worksheetClient = worksheetClient ?? throw new ArgumentNullException(nameof(worksheetClient));

            if (ranges.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(ranges));
            }

            this.ranges = ranges;
            this.reportSheetDefinition = reportSheetDefinition ?? throw new ArgumentNullException(nameof(reportSheetDefinition));
            // Only the book name and location manager are kept from the workbook client, and the
            // sheet id and name are read once here, so later location lookups use these captured
            // values.
            bookName = workbookClient.FullName;
            sheetInfo = new SheetInfo(this.worksheetClient.GetSheetId(), this.worksheetClient.SheetName);
            locationManager = workbookClient.LocationManager;
        }

        protected override ActionResult ExecuteInternal()
        {
            // This local hides the sortedRanges field; a null or empty result from the worksheet
            // client counts as failure, and no part is touched.
            var sortedRanges = worksheetClient.Sort(ranges);
            if (sortedRanges is null || !sortedRanges.Any())
            {
                return ActionResult.Failed;
            }

            SortParts(sortedRanges);
            executedRanges = sortedRanges;

            return ActionResult.Success;
        }

        protected override ActionResult RevertInternal()
        {
            // Each range is sorted back: the content that Execute moved from the i-th position to
            // another one is moved from there back to the i-th position, and the parts follow.
            var inverseRanges = new RowColumnRangeCollection<T>();
            foreach (var range in executedRanges)
            {
                var positions = range.Locations.OrderBy(l => l).ToList();
                var sortOrderLookup = range.Locations.Select((Location, SortOrder) => (Location, SortOrder))
                    .ToDictionary(p => p.Location, p => p.SortOrder);
                // Worked example with A < B < C: if Execute sorted a range listed as [C, A, B],
                // SortParts moved A to B, B to C and C to A. Here positions is [A, B, C] and the
                // lookup gives A 1, B 2, C 0, so the inverse range is [B, C, A], which moves B to
                // A, C to B and A to C.
                inverseRanges.Add(new RowColumnRange<T>(range.Id, positions.Select(l => positions[sortOrderLookup[l]])));
            }

            var revertedRanges = worksheetClient.Sort(inverseRanges);
            if (revertedRanges is null || !revertedRanges.Any())
            {
                return ActionResult.Failed;
            }

            SortParts(revertedRanges);
            // Clearing comes after SortParts, so it also drops the Ids that the reverting
            // SortParts just added.
            sortedRanges.Clear();

            return ActionResult.Success;
        }

        /// <summary>
        /// Locations lists old cells in their new order: a part found at the i-th listed location
        /// moves to the i-th smallest cell of the range. A location listed twice makes ToDictionary
        /// throw.
        /// </summary>
        private void SortParts(RowColumnRangeCollection<T> sortedRanges)
        {
            foreach (var range in sortedRanges)
            {
                // Updating part location and suppressions
                var sortOrderLookup = range.Locations.Select((Location, SortOrder) => (Location, SortOrder))
                    .ToDictionary(p => p.Location, p => p.SortOrder);
                var newRangeLocations = range.Locations.OrderBy(l => l).ToList();
                var newPartsCache = new List<ReportPart>(newRangeLocations.Count);
                var locationMap = new Dictionary<Location, Location>(newRangeLocations.Count);
                // All moving parts are removed before any is re-added, so a swap such as A to B
                // and B to A does not add a part at a cell still holding the other one.
                foreach (var location in newRangeLocations)
                {
                    var part = reportSheetDefinition.GetPart(location);
                    var newLocation = newRangeLocations[sortOrderLookup[location]];
                    // Cells with no part, and parts that keep their place, stay out of
                    // locationMap, so the suppression and cell-part updates below only see cells
                    // that had a moving part.
                    if (part != null && location != newLocation)
                    {
                        newPartsCache.Add(part);
                        reportSheetDefinition.RemovePart(location);
                        locationMap.Add(location, newLocation);
                    }
                }

                if (newPartsCache.Count > 0)
                {
                    foreach (var part in newPartsCache)
                    {
                        part.Location = locationMap[part.Location];
                        reportSheetDefinition.AddPart(part);
                    }

                    foreach (var part in reportSheetDefinition.GetParts().Where(p => p.Suppressions.SuppressionLocations.Count > 0))
                    {
                        UpdateLocationsInSuppressions(part.Suppressions, locationMap);
                    }

                    // Updating part location within locationManager
                    UpdateLocationsInCellParts(range, locationMap);
                    // The field needs this. because the parameter hides it; only ranges with a
                    // moved part are recorded.
                    this.sortedRanges.Add(range.Id);
                }
            }
        }

        /// <summary>
        /// Suppression locations that moved are mapped to their new places and the others are kept;
        /// if any moved, the whole list is replaced by the mapped locations.
        /// </summary>
        private static void UpdateLocationsInSuppressions(PartSuppressions suppressions, Dictionary<Location, Location> locationMap)
        {
            var partSuppressions = new List<Location>();
            var moved = false;
            foreach (var suppressionLocation in suppressions.SuppressionLocations)
            {
                if (locationMap.TryGetValue(suppressionLocation, out Location value))
                {
                    partSuppressions.Add(value);
                    moved = true;
                }
                else
                {
                    partSuppressions.Add(suppressionLocation);
                }
            }

            if (moved)
            {
                suppressions.ClearSuppressionLocations();
                suppressions.AddSuppressionLocations(partSuppressions);
            }
        }

        /// <summary>
        /// Moves the cell parts of each moved cell: they leave the sheet definition, their old
        /// locations are removed from the location manager, and new ones are created in one call.
        /// Each response finds its part again through the part Id sent as the correlation id.
        /// </summary>
        private void UpdateLocationsInCellParts(RowColumnRange<T> range, IDictionary<Location, Location> locationMap)
        {
            var partsCache = new Dictionary<Guid, ReportPart>();
            var createLocationArguments = new List<CreateLocationArguments>();
            foreach (var kvp in locationMap)
            {
                // ToArray takes a copy because RemovePart changes the definition during the loop;
                // a part Id found twice makes Dictionary.Add throw.
                foreach (var part in reportSheetDefinition.GetCellParts(kvp.Key).ToArray())
                {
                    partsCache.Add(part.Id, part);
                    reportSheetDefinition.RemovePart(part.Location);
                    createLocationArguments.Add(GetCreateLocationArgument(range.IsRowRange, part, kvp.Value));
                }
            }

            if (partsCache.Count > 0)
            {
                locationManager.RemoveLocations(locationManager.GetLocations(partsCache.Select(kvp =>
                    LocationHelper.GetLocationInfo(bookName, sheetInfo, kvp.Value.Location.LocationInfo))));
            }
            else
            {
                return;
            }

            var responses = locationManager.CreateLocations(createLocationArguments);

            foreach (var response in responses)
            {
                var part = partsCache[response.CorrelationId];
                part.Location = response.Location;
                reportSheetDefinition.AddPart(part);
            }
        }

        private CreateLocationArguments GetCreateLocationArgument(bool isRowRange, ReportPart reportPart, Location newLocation)
        {
            var cellAddress = LocationHelper.GetCellAddress(reportPart.Location);
            var newPartLocationArg = LocationHelper.GetCellAddress(newLocation);

            // A row range keeps the part's own column and takes the new row, and a column range
            // keeps the row and takes the new column; for example, a part at D5 whose row moves
            // from 5 to 8 gets D8.
            var locationInfoCellAddress = isRowRange
                ? new CellAddress(newPartLocationArg.Row, cellAddress.Column)
                : new CellAddress(cellAddress.Row, newPartLocationArg.Column);

            var locationInfo = LocationHelper.GetLocationInfo(bookName, sheetInfo, locationInfoCellAddress);

            return new CreateLocationArguments(locationInfo, reportPart.Id);
        }
    }
}
