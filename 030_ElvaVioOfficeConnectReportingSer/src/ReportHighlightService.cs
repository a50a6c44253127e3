/*
 * Highlights the criteria and label cells of a report sheet in two configured colors and later
 * puts back the formats that were there. Apply asks ReportCellProvider for the sheet's report
 * cells and keeps those that pass the optional cell, row and column filters. It then records the
 * current formatting of each affected cell against its tracked location, and only after that
 * paints the cells. The lookup it returns, keyed by the old format, is what Clear takes back:
 * Clear resolves each stored location again, repaints the old formats group by group, and returns
 * the locations it cleared. Both methods select cells with the same rule in IsValidAddress.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class ReportHighlightService : IReportHighlightService
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly ILocationManager locationManager;
        private readonly IUpdateLocationsService updateLocationsService;
        private readonly string bookName;
        private readonly RangeFormat criteriaColor;
        private readonly RangeFormat labelColor;

        public ReportHighlightService(ISpreadsheetApplicationClient applicationClient, ILocationManager locationManager, IUpdateLocationsService updateLocationsService, string bookName, int criteriaColor, int labelColor)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.updateLocationsService = updateLocationsService ?? throw new ArgumentNullException(nameof(updateLocationsService));
            this.bookName = bookName ?? throw new ArgumentNullException(nameof(bookName));
            // The integer colors are converted once here, so every Apply paints with the same two
            // formats.
            this.criteriaColor = RangeFormat.ColorFromInt(criteriaColor);
            this.labelColor = RangeFormat.ColorFromInt(labelColor);
        }

        /// <summary>
        /// No filters are passed, so every criteria and label cell of the sheet qualifies.
        /// </summary>
        public ILookup<RangeFormat, FormatLocation> Apply(IGridPresenter gridPresenter, Sheet sheet)
        {
            return Apply(gridPresenter, sheet, null, null, null);
        }

        /// <summary>
        /// Null for cells, rows or columns means that filter is not given. The returned lookup
        /// groups tracked locations by the format they had before highlighting and is the input
        /// Clear needs to undo it.
        /// </summary>
        public ILookup<RangeFormat, FormatLocation> Apply(IGridPresenter gridPresenter, Sheet sheet, IEnumerable<CellAddress> cells, IEnumerable<int> rows, IEnumerable<int> columns)
        {
            if (gridPresenter == null)
            {
                throw new ArgumentNullException(nameof(gridPresenter));
            }

            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // Sheets without a report definition get an empty lookup without the grid being
            // touched or the timing event being started.
            if (sheet.GetDefinition<ReportSheetDefinition>() == null)
            {
                return EmptyLookup();
            }

            var eventType = EventType.ReportHighlightApply;
            TimingEventSource.Log.EventStarted(eventType, "Applying");
            HashSet<int> rowInclusions = null;
            HashSet<int> columnInclusions = null;
            HashSet<CellAddress> cellInclusions = null;

            // The filters are copied into hash sets once, so the per-cell checks in IsValidAddress
            // are set lookups. An empty sequence becomes an empty set, which, unlike null, still
            // counts as a filter and matches nothing of its kind.
            if (cells != null)
            {
                cellInclusions = new HashSet<CellAddress>(cells);
            }
            if (rows != null)
            {
                rowInclusions = new HashSet<int>(rows);
            }
            if (columns != null)
            {
                columnInclusions = new HashSet<int>(columns);
            }

            try
            {
                // This runs before the location manager is queried in GetExistingColors.
                updateLocationsService.Update(bookName, sheet, false);
                var intersectionResult = GetHighlightableIntersections(sheet, cellInclusions, rowInclusions, columnInclusions);
                if (!intersectionResult.HasResults)
                {
                    return EmptyLookup();
                }
                // ToList forces the lazy GetExistingColors to read every current format now.
                // Otherwise the formats would be read only at ToLookup, after SetColor below, and
                // the highlight colors would be recorded as the ones to restore.
                var existingColors = GetExistingColors(intersectionResult, gridPresenter, new SheetInfo(sheet.Id)).ToList();
                applicationClient.ExecuteWithoutScreenUpdates(() =>
                {
                    // As IntersectionResult is built, CriteriaAddresses and LabelAddresses hold
                    // the plain report cell addresses, so only the intersection cells themselves
                    // are painted, with screen updates suspended for both calls.
                    gridPresenter.SetColor(intersectionResult.CriteriaAddresses, criteriaColor);
                    gridPresenter.SetColor(intersectionResult.LabelAddresses, labelColor);
                });
                return existingColors.ToLookup(c => c.Item1, c => c.Item2);
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(eventType, "Applying");
            }
        }

        /// <summary>
        /// A lookup with no groups; the key selector is never called because the source is empty.
        /// </summary>
        private static ILookup<RangeFormat, FormatLocation> EmptyLookup()
        {
            return Enumerable.Empty<FormatLocation>().ToLookup(x => default(RangeFormat));
        }

        /// <summary>
        /// Lazily pairs the current formatting of each cell about to be painted with where that
        /// cell is tracked. Keys with Row 0 stand for columns and keys with Column 0 stand for
        /// rows, as SetCells builds them. Real cells are yielded at once with their own location.
        /// Row and column keys are collected first, then every stored row is crossed with every
        /// stored column, each pair yielding the formatting of their intersection. Example: rows 5
        /// and 7 with columns 3 and 4 yield (5,3), (5,4), (7,3) and (7,4).
        /// </summary>
        private IEnumerable<(RangeFormat, FormatLocation)> GetExistingColors(IntersectionResult intersectionResult, IGridPresenter gridPresenter, SheetInfo sheetInfo)
        {
            var rows = new Dictionary<int, Location>();
            var columns = new Dictionary<int, Location>();
            var combined = intersectionResult.CriteriaLocations.Union(intersectionResult.LabelLocations);
            // Union drops a key that is in both the criteria and label sets, so each key is looked
            // up once.
            var highlightedLocations = locationManager.GetLocations(combined.Select(a => LocationHelper.GetLocationInfo(bookName, sheetInfo, a, LocationInfo.HighlightCategory)), true);
            foreach (var location in highlightedLocations)
            {
                var address = LocationHelper.GetCellAddress(location.LocationInfo);
                if (!address.IsEmpty)
                {
                    // For a repeated column or row, a later location replaces the earlier one in
                    // the dictionary.
                    if (address.Row == 0)
                    {
                        columns[address.Column] = location;
                    }
                    else if (address.Column == 0)
                    {
                        rows[address.Row] = location;
                    }
                    else
                    {
                        yield return (gridPresenter.GetFormatting(address), new FormatLocation(location));
                    }
                }
            }

            foreach (var row in rows)
            {
                foreach (var column in columns)
                {
                    yield return (gridPresenter.GetFormatting(new CellAddress(row.Key, column.Key)),
                                    new FormatLocation(row.Value, column.Value));
                }
            }
        }

        public IEnumerable<Location> Clear(IGridPresenter gridPresenter, ILookup<RangeFormat, FormatLocation> previousFormatting)
        {
            return Clear(gridPresenter, previousFormatting, null, null, null);
        }

        /// <summary>
        /// Restores the formats recorded by Apply. Each lookup group is one old format. Its
        /// locations are resolved again through the location manager, and the cell addresses come
        /// from those resolved locations. The returned set holds each cleared location once.
        /// </summary>
        public IEnumerable<Location> Clear(IGridPresenter gridPresenter, ILookup<RangeFormat, FormatLocation> previousFormatting, IEnumerable<CellAddress> cells, IEnumerable<int> rows, IEnumerable<int> columns)
        {
            if (gridPresenter == null)
            {
                throw new ArgumentNullException(nameof(gridPresenter));
            }

            if (previousFormatting == null)
            {
                throw new ArgumentNullException(nameof(previousFormatting));
            }

            // The same event type as Apply is timed, told apart only by the "Clearing" label.
            var eventType = EventType.ReportHighlightApply;
            TimingEventSource.Log.EventStarted(eventType, "Clearing");
            HashSet<int> rowInclusions = null;
            HashSet<int> columnInclusions = null;
            HashSet<CellAddress> cellInclusions = null;

            if (cells != null)
            {
                cellInclusions = new HashSet<CellAddress>(cells);
            }
            if (rows != null)
            {
                rowInclusions = new HashSet<int>(rows);
            }
            if (columns != null)
            {
                columnInclusions = new HashSet<int>(columns);
            }

            try
            {
                var locationResults = new HashSet<Location>();
                var existingAddresses = new List<CellAddress>();
                // One cache is shared by every GetLocation call in this run.
                var cache = locationManager.CreateCache();
                foreach (var previousFormat in previousFormatting)
                {
                    foreach (var format in previousFormat)
                    {
                        if (format.CellLocation != null)
                        {
                            var location = locationManager.GetLocation(format.CellLocation.LocationInfo, cache);
                            var address = LocationHelper.GetCellAddress(location);
                            // Single cells are filtered the same way Apply selected them.
                            if (IsValidAddress(address, cellInclusions, rowInclusions, columnInclusions))
                            {
                                existingAddresses.Add(address);
                                locationResults.Add(location);
                            }
                        }
                        else if (format.RowLocation != null && format.ColumnLocation != null)
                        {
                            // A row and column pair stands for an intersection, so its current
                            // cell is built from the row location's Row and the column location's
                            // Column.
                            var rowLocation = locationManager.GetLocation(format.RowLocation.LocationInfo, cache);
                            var columnLocation = locationManager.GetLocation(format.ColumnLocation.LocationInfo, cache);
                            var rowAddress = LocationHelper.GetCellAddress(rowLocation);
                            var columnAddress = LocationHelper.GetCellAddress(columnLocation);
                            var cellAddress = new CellAddress(rowAddress.Row, columnAddress.Column);
                            if (IsValidAddress(cellAddress, cellInclusions, rowInclusions, columnInclusions))
                            {
                                existingAddresses.Add(cellAddress);
                                // With no filters both header locations are reported. With
                                // filters, a header location is reported only when its own row or
                                // column was named, so a cell filter alone reports neither even
                                // though the cell is repainted.
                                if (IsClearingAll(cellInclusions, rowInclusions, columnInclusions))
                                {
                                    locationResults.Add(rowLocation);
                                    locationResults.Add(columnLocation);
                                }
                                else
                                {
                                    if (rowInclusions?.Contains(cellAddress.Row) == true)
                                    {
                                        locationResults.Add(rowLocation);
                                    }
                                    if (columnInclusions?.Contains(cellAddress.Column) == true)
                                    {
                                        locationResults.Add(columnLocation);
                                    }
                                }
                            }
                        }
                    }

                    // Each group is painted with its own key format, and the list is emptied
                    // afterwards so the next group starts fresh. A group whose locations were all
                    // filtered out still calls SetColor with an empty list.
                    applicationClient.ExecuteWithoutScreenUpdates(() =>
                    {
                        gridPresenter.SetColor(existingAddresses, previousFormat.Key);
                    });
                    existingAddresses.Clear();
                }

                return locationResults;
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(eventType, "Clearing");
            }
        }

        /// <summary>
        /// Rejects empty addresses and addresses flagged IsRow or IsColumn, then applies the
        /// filters. With none given, every address is accepted. With rows and columns together, a
        /// match on either is enough; otherwise the single given filter decides. The cell set is
        /// consulted only when rows and columns are both null. Example: rows {4} and columns {2}
        /// accept (4,9) and (8,2) but not (8,9).
        /// </summary>
        private static bool IsValidAddress(CellAddress address, HashSet<CellAddress> cells, HashSet<int> rows, HashSet<int> columns)
        {
            if (address.IsEmpty || address.IsRow || address.IsColumn)
            {
                return false;
            }

            if (IsClearingAll(cells, rows, columns))
            {
                return true;
            }

            if (rows != null && columns != null)
            {
                return rows.Contains(address.Row) || columns.Contains(address.Column);
            }

            if (rows != null)
            {
                return rows.Contains(address.Row);
            }

            if (columns != null)
            {
                return columns.Contains(address.Column);
            }

            return cells.Contains(address);
        }

        /// <summary>
        /// Only all three being null counts; an empty set is still a filter.
        /// </summary>
        private static bool IsClearingAll(IEnumerable<CellAddress> cells, HashSet<int> rows, HashSet<int> columns)
        {
            return cells == null && rows == null && columns == null;
        }

        /// <summary>
        /// As constructed in GetHighlightableIntersections, CriteriaLocations and LabelLocations
        /// receive the key sets built by SetCells, and CriteriaAddresses and LabelAddresses receive
        /// the plain report cell addresses.
        /// </summary>
        private class IntersectionResult
        {
            public IntersectionResult(IEnumerable<CellAddress> criteriaLocations, IEnumerable<CellAddress> labelLocations, IEnumerable<CellAddress> criteriaAddresses, IEnumerable<CellAddress> labelAddresses)
            {
                CriteriaLocations = criteriaLocations;
                LabelLocations = labelLocations;
                CriteriaAddresses = criteriaAddresses;
                LabelAddresses = labelAddresses;
            }

            /// <summary>
            /// Each accepted report cell adds at least one key, so this is false only when no cell
            /// passed the filters.
            /// </summary>
            public bool HasResults => CriteriaLocations.Any() || LabelLocations.Any();

            public IEnumerable<CellAddress> CriteriaLocations { get; }

            public IEnumerable<CellAddress> LabelLocations { get; }

            public IEnumerable<CellAddress> CriteriaAddresses { get; }

            public IEnumerable<CellAddress> LabelAddresses { get; }
        }

        /// <summary>
        /// Walks the sheet's report cells and, for each criteria or label cell that passes the
        /// filters, records its address and its location keys in the matching pair of sets; cells
        /// of any other intersection type are ignored. Hash sets drop repeated keys: two label
        /// cells in row 5 without a report definition add (5,0) only once.
        /// </summary>
        private static IntersectionResult GetHighlightableIntersections(Sheet sheet, HashSet<CellAddress> cellInclusions, HashSet<int> rowInclusions, HashSet<int> columnInclusions)
        {
            // A cell with its own report definition is keyed by its own address. Otherwise it is
            // keyed through its row and column, as (row, 0) and (0, column). Example: (5,3)
            // without a definition adds (5,0) and (0,3).
            void SetCells(ReportCell cell, HashSet<CellAddress> addresses)
            {
                const int RowCoordinate = 0;
                const int ColumnCoordinate = 0;

                if (cell.HasReportDefinition)
                {
                    addresses.Add(cell.CellAddress);
                }
                else
                {
                    addresses.Add(new CellAddress(cell.CellAddress.Row, RowCoordinate));
                    addresses.Add(new CellAddress(ColumnCoordinate, cell.CellAddress.Column));
                }
            }
            var cellProvider = new ReportCellProvider();
            var criteriaAddresses = new HashSet<CellAddress>();
            var criteriaLocations = new HashSet<CellAddress>();
            var labelAddresses = new HashSet<CellAddress>();
            var labelLocations = new HashSet<CellAddress>();

            foreach (var cell in cellProvider.GetReportCells(sheet))
            {
                if (IsValidAddress(cell.CellAddress, cellInclusions, rowInclusions, columnInclusions))
                {
                    if (cell.IntersectionType == Controller.ReportCellType.Label)
                    {
                        SetCells(cell, labelAddresses);
                        labelLocations.Add(cell.CellAddress);
                    }
                    else if (cell.IntersectionType == Controller.ReportCellType.Criteria)
                    {
                        SetCells(cell, criteriaAddresses);
                        criteriaLocations.Add(cell.CellAddress);
                    }
                }
            }

            return new IntersectionResult(criteriaAddresses, labelAddresses, criteriaLocations, labelLocations);
        }
    }
}
