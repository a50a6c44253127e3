/*
 * Colors the criteria and label cells of a report sheet and later puts back the formatting those
 * cells had before. Apply reads the sheet's report cells and keeps those that pass the optional
 * cell, row and column filters. It records each target's current formatting against a location
 * from the location manager, and only then paints the criteria and label colors; it returns those
 * records grouped by the old format. Clear takes that lookup, resolves each stored location again
 * through the location manager, and restores every group's format at the address the location
 * gives now. Both methods filter with IsValidAddress, so a filtered Clear selects cells the same
 * way a filtered Apply did.
 */
namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;

    /// <summary>
    /// Class for highlighting reports' cells.
    /// </summary>
    public class ReportHighlightService : IReportHighlightService
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly ILocationManager locationManager;
        private readonly IUpdateLocationsService updateLocationsService;
        /// <summary>
        /// Workbook name used both for the location update and to build the location info of every
        /// highlighted address.
        /// </summary>
        private readonly string bookName;
        /// <summary>
        /// Painted over criteria cells by Apply.
        /// </summary>
        private readonly RangeFormat criteriaColor;
        /// <summary>
        /// Painted over label cells by Apply.
        /// </summary>
        private readonly RangeFormat labelColor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportHighlightService" /> class.
        /// </summary>
        /// <param name="applicationClient">The application client.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="updateLocationsService">The update locations service.</param>
        /// <param name="bookName">Name of the book.</param>
        /// <param name="criteriaColor">The criteria color.</param>
        /// <param name="labelColor">The label color.</param>
        /// <exception cref="System.ArgumentNullException">The application client cannot be null.
        /// or
        /// The location manager cannot be null.</exception>
        public ReportHighlightService(
            ISpreadsheetApplicationClient applicationClient,
            ILocationManager locationManager,
            IUpdateLocationsService updateLocationsService,
            string bookName,
            int criteriaColor,
            int labelColor)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.updateLocationsService = updateLocationsService ?? throw new ArgumentNullException(nameof(updateLocationsService));
            this.bookName = bookName ?? throw new ArgumentNullException(nameof(bookName));
            // Colors arrive as ints and are turned into RangeFormat values once here, so every
            // Apply call reuses them.
            this.criteriaColor = RangeFormat.ColorFromInt(criteriaColor);
            this.labelColor = RangeFormat.ColorFromInt(labelColor);
        }

        /// <summary>
        /// Applies highlight color to report cell's prompts.
        /// </summary>
        /// <param name="gridPresenter">The grid presenter.</param>
        /// <param name="sheet">The sheet.</param>
        /// <returns>The previous cell formatting of the report cell's prompts.</returns>
        /// <exception cref="ArgumentNullException">
        /// gridPresenter
        /// or
        /// sheet.
        /// </exception>
        public ILookup<RangeFormat, FormatLocation> Apply(IGridPresenter gridPresenter, Sheet sheet)
        {
            // Null filters mean every report cell on the sheet is considered.
            return Apply(gridPresenter, sheet, null, null, null);
        }

        /// <summary>
        /// Applies highlight color to sheet's cells.
        /// </summary>
        /// <param name="gridPresenter">The grid presenter.</param>
        /// <param name="sheet">The sheet.</param>
        /// <param name="cells">The addresses to be checked if they have prompts to highlight. All addresses are checked if set to null.</param>
        /// <param name="rows">The rows' indexes to be checked if they have prompts to highlight. All rows are checked if set to null.</param>
        /// <param name="columns">The columns' indexes to be checked if they have prompts to highlight. All columns are checked if set to null.</param>
        /// <returns>
        /// The previous cell formatting of the report cell' prompts.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// gridPresenter
        /// or
        /// sheet.
        /// </exception>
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

            // A sheet without a report definition has nothing to highlight; the empty lookup it
            // returns makes a later Clear do nothing.
            if (sheet.GetDefinition<ReportSheetDefinition>() == null)
            {
                return EmptyLookup();
            }

            const string ApplyingDescription = "Applying";
            // Paired with EventCompleted in the finally block, so the timing event is closed even
            // when the try block returns early or throws.
            TimingEventSource.Log.EventStarted(EventType.MemberApply, ApplyingDescription);

            // A null set means no filter on that axis; the enumerables are copied into sets once
            // here, so each per-cell check is a set lookup.
            var rowInclusions = (HashSet<int>)null;
            var columnInclusions = (HashSet<int>)null;
            var cellInclusions = (HashSet<CellAddress>)null;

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
                // Runs the location update for this book and sheet before the report cells are
                // read and their locations looked up.
                this.updateLocationsService.Update(this.bookName, sheet, false);
                var result = GetHighlightableIntersections(sheet, cellInclusions, rowInclusions, columnInclusions);
                // Nothing passed the filters, so nothing is colored and the empty lookup is
                // returned.
                if (!result.HasResults)
                {
                    return EmptyLookup();
                }

                // ToList forces the lazy GetExistingColors iterator here; the old formatting must
                // be read before SetColor below overwrites it, or the lookup would hold the
                // highlight colors instead.
                var existingColors = this.GetExistingColors(result, gridPresenter, new SheetInfo(sheet.Id)).ToList();

                // Set new color highlights.
                this.applicationClient.ExecuteWithoutScreenUpdates(() =>
                {
                    // Only the report cell addresses are painted; the prompt addresses were used
                    // just to record formats.
                    gridPresenter.SetColor(result.CriteriaAddresses, this.criteriaColor);
                    gridPresenter.SetColor(result.LabelAddresses, this.labelColor);
                });

                // Grouping by the old format lets Clear restore each distinct format with a single
                // SetColor call.
                return existingColors.ToLookup(c => c.Item1, c => c.Item2);
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.MemberApply, ApplyingDescription);
            }
        }

        private static ILookup<RangeFormat, FormatLocation> EmptyLookup()
        {
            // With no elements there are no groups, so the key selector never runs.
            return Enumerable.Empty<FormatLocation>().ToLookup(x => (RangeFormat)null);
        }

        /// <summary>
        /// Lazily pairs each highlight target with its current formatting. Single-cell prompts give
        /// one pair each. Row-only prompts (column 0) and column-only prompts (row 0) are collected
        /// first and then crossed, so every collected row is paired with every collected column.
        /// Example: row prompts at rows 5 and 7 and a column prompt at column 3 yield pairs for
        /// (5,3) and (7,3).
        /// </summary>
        private IEnumerable<(RangeFormat, FormatLocation)> GetExistingColors(IntersectionResult intersectionResult, IGridPresenter gridPresenter, SheetInfo sheetInfo)
        {
            var rows = new Dictionary<int, Location>();
            var columns = new Dictionary<int, Location>();

            // Union drops duplicate addresses; for example, two label cells in row 4 without a
            // report definition add (4,0) only once. Each address becomes a LocationInfo in the
            // highlight category before the manager returns the locations.
            var locations = this.locationManager.GetLocations(intersectionResult.CriteriaLocations.Union(intersectionResult.LabelLocations).Select(a => LocationHelper.GetLocationInfo(this.bookName, sheetInfo, a, LocationInfo.HighlightCategory)), true);

            foreach (var location in locations)
            {
                var address = LocationHelper.GetCellAddress(location.LocationInfo);

                // Locations whose address resolves to empty are skipped and get no saved format.
                if (address.IsEmpty)
                {
                    continue;
                }

                // Row 0 marks a column-only prompt; it is keyed by column, so a repeat of the same
                // column replaces the earlier location.
                if (address.Row == 0)
                {
                    columns[address.Column] = location;
                    continue;
                }

                // Column 0 marks a row-only prompt, keyed by row in the same way.
                if (address.Column == 0)
                {
                    rows[address.Row] = location;
                    continue;
                }

                // A real cell: its current formatting is stored together with its own location.
                yield return (gridPresenter.GetFormatting(address), new FormatLocation(location));
            }

            foreach (var row in rows)
            {
                foreach (var column in columns)
                {
                    // Each pair saves both the row and the column location, so Clear can rebuild
                    // the address from wherever those two resolve then.
                    var cellAddress = new CellAddress(row.Key, column.Key);
                    yield return (gridPresenter.GetFormatting(cellAddress), new FormatLocation(row.Value, column.Value));
                }
            }
        }

        /// <summary>
        /// Clears highlight color on all cells.
        /// </summary>
        /// <param name="gridPresenter">The grid presenter.</param>
        /// <param name="previousFormatting">The previous formatting.</param>
        /// <returns>The locations of previously highlighted cells.</returns>
        /// <exception cref="ArgumentNullException">
        /// gridPresenter
        /// or
        /// previousFormatting.
        /// </exception>
        public IEnumerable<Location> Clear(IGridPresenter gridPresenter, ILookup<RangeFormat, FormatLocation> previousFormatting)
        {
            // Null filters restore every entry in the lookup.
            return Clear(gridPresenter, previousFormatting, null, null, null);
        }

        /// <summary>
        /// Clears highlight color on cells.
        /// </summary>
        /// <param name="gridPresenter">The grid presenter.</param>
        /// <param name="previousFormatting">The previous formatting.</param>
        /// <param name="cells">The locations to be cleared. All locations are cleared if set to null.</param>
        /// <param name="rows">The rows to be cleared. All rows are cleared if set to null.</param>
        /// <param name="columns">The columns to be cleared. All columns are cleared if set to null.</param>
        /// <returns>
        /// The locations of previously highlighted cells.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// gridPresenter
        /// or
        /// previousFormatting.
        /// </exception>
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

            const string ClearingDescription = "Clearing";
            // Logged under the same event type as Apply, with its own description, and closed in
            // the finally block.
            TimingEventSource.Log.EventStarted(EventType.MemberApply, ClearingDescription);

            var rowInclusions = (HashSet<int>)null;
            var columnInclusions = (HashSet<int>)null;
            var cellInclusions = (HashSet<CellAddress>)null;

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
                var existingLocations = new HashSet<Location>();
                var existingAddresses = new List<CellAddress>();

                // One cache serves every GetLocation call made during this clear.
                var locationCache = this.locationManager.CreateCache();

                // Each group holds the locations that shared one format before Apply; the group's
                // addresses are collected and then restored with the group's key.
                foreach (var previousFormat in previousFormatting)
                {
                    foreach (var formatLocation in previousFormat)
                    {
                        // Single-cell entries: the location is resolved again and its present
                        // address is filtered; the continue skips the row/column branch.
                        if (formatLocation.CellLocation != null)
                        {
                            var location = this.locationManager.GetLocation(formatLocation.CellLocation.LocationInfo, locationCache);
                            var address = LocationHelper.GetCellAddress(location);

                            // Single cells are filtered the same way Apply selected them.
                            if (IsValidAddress(address, cellInclusions, rowInclusions, columnInclusions))
                            {
                                existingAddresses.Add(address);
                                existingLocations.Add(location);
                            }

                            continue;
                        }

                        // Row/column pair entries; an entry with neither a cell location nor both
                        // halves is ignored.
                        if (formatLocation.RowLocation != null && formatLocation.ColumnLocation != null)
                        {
                            var rowLocation = this.locationManager.GetLocation(formatLocation.RowLocation.LocationInfo, locationCache);
                            var colLocation = this.locationManager.GetLocation(formatLocation.ColumnLocation.LocationInfo, locationCache);
                            var rowAddress = LocationHelper.GetCellAddress(rowLocation);
                            var columnAddress = LocationHelper.GetCellAddress(colLocation);

                            // The row comes from the row location and the column from the column
                            // location; for example, locations at (12,0) and (0,4) give (12,4).
                            var address = new CellAddress(rowAddress.Row, columnAddress.Column);

                            if (IsValidAddress(address, cellInclusions, rowInclusions, columnInclusions))
                            {
                                existingAddresses.Add(address);

                                // With no filters, both prompt locations are reported. With
                                // filters, only the row or column location whose index was asked
                                // for is reported, so a cells-only filter reports neither.
                                if (IsClearingAll(cellInclusions, rowInclusions, columnInclusions))
                                {
                                    existingLocations.Add(rowLocation);
                                    existingLocations.Add(colLocation);
                                }
                                else
                                {
                                    if (rowInclusions?.Contains(address.Row) == true)
                                    {
                                        existingLocations.Add(rowLocation);
                                    }

                                    if (columnInclusions?.Contains(address.Column) == true)
                                    {
                                        existingLocations.Add(colLocation);
                                    }
                                }
                            }
                        }
                    }

                    // SetColor runs once per group, even when that group's list is empty, putting
                    // back this group's old format.
                    this.applicationClient.ExecuteWithoutScreenUpdates(() =>
                    {
                        gridPresenter.SetColor(existingAddresses, previousFormat.Key);
                    });

                    // Clear list so addresses won't double up in next round
                    existingAddresses.Clear();
                }

                // A set, so a row or column location shared by many crossed cells is returned
                // once.
                return existingLocations;
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.MemberApply, ClearingDescription);
            }
        }

        /// <summary>
        /// Decides whether an address takes part. Empty addresses and addresses flagged IsRow or
        /// IsColumn are always rejected, and with no filters every other address passes. When rows
        /// or columns are given, the cells filter is not consulted. With both, matching either
        /// index is enough; for example, rows {2} and columns {5} accept (2,9) and (7,5). The cells
        /// set decides only when rows and columns are both null.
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
        /// True only when none of the three filters is set.
        /// </summary>
        private static bool IsClearingAll(IEnumerable<CellAddress> cells, HashSet<int> rows, HashSet<int> columns)
        {
            return cells == null && rows == null && columns == null;
        }

        /// <summary>
        /// Walks the sheet's report cells and sorts those that pass the filters into criteria and
        /// label sets. Each kind gets two sets: the prompt addresses used to look up locations and
        /// save formats, and the cell addresses that get colored.
        /// </summary>
        private static IntersectionResult GetHighlightableIntersections(Sheet sheet, HashSet<CellAddress> cellInclusions, HashSet<int> rowInclusions, HashSet<int> columnInclusions)
        {
            // A cell with its own report definition is its own prompt. Otherwise its row and
            // column are recorded as a row-only (column 0) and a column-only (row 0) address; for
            // example, (3,5) adds (3,0) and (0,5).
            void SetCells(ReportCell cell, HashSet<CellAddress> addresses)
            {
                if (cell.HasReportDefinition)
                {
                    addresses.Add(cell.CellAddress);
                    return;
                }

                addresses.Add(new CellAddress(cell.CellAddress.Row, 0));
                addresses.Add(new CellAddress(0, cell.CellAddress.Column));
            }

            var controller = new ReportCellProvider();

            var criteriaPromptLocations = new HashSet<CellAddress>();
            var criteriaCellLocations = new HashSet<CellAddress>();
            var labelPromptLocations = new HashSet<CellAddress>();
            var labelCellLocations = new HashSet<CellAddress>();

            foreach (var promptCell in controller.GetReportCells(sheet))
            {
                // The same filter Clear applies, so both methods select the same cells.
                if (!IsValidAddress(promptCell.CellAddress, cellInclusions, rowInclusions, columnInclusions))
                {
                    continue;
                }

                // Cells of any other intersection type are neither saved nor colored.
                if (promptCell.IntersectionType == ReportCellType.LabelCell)
                {
                    SetCells(promptCell, labelPromptLocations);

                    labelCellLocations.Add(promptCell.CellAddress);
                    continue;
                }

                if (promptCell.IntersectionType == ReportCellType.CriteriaCell)
                {
                    SetCells(promptCell, criteriaPromptLocations);

                    criteriaCellLocations.Add(promptCell.CellAddress);
                }
            }

            return new IntersectionResult(
                criteriaPromptLocations,
                labelPromptLocations,
                criteriaCellLocations,
                labelCellLocations);
        }

        /// <summary>
        /// Holds the four sets built by GetHighlightableIntersections. The Locations properties are
        /// prompt addresses passed to GetExistingColors; the Addresses properties are the cell
        /// addresses that Apply paints.
        /// </summary>
        private class IntersectionResult
        {
            public IntersectionResult(
                IEnumerable<CellAddress> criteriaLocations,
                IEnumerable<CellAddress> labelLocations,
                IEnumerable<CellAddress> criteriaAddresses,
                IEnumerable<CellAddress> labelAddresses)
            {
                this.CriteriaLocations = criteriaLocations;
                this.LabelLocations = labelLocations;
                this.CriteriaAddresses = criteriaAddresses;
                this.LabelAddresses = labelAddresses;
            }

            /// <summary>
            /// Checks only the prompt sets; each accepted cell adds at least one prompt, so this is
            /// false only when no cell passed the filters.
            /// </summary>
            public bool HasResults => this.CriteriaLocations.Any() || this.LabelLocations.Any();

            public IEnumerable<CellAddress> CriteriaLocations { get; }

            public IEnumerable<CellAddress> LabelLocations { get; }

            public IEnumerable<CellAddress> CriteriaAddresses { get; }

            public IEnumerable<CellAddress> LabelAddresses { get; }
        }
    }
}
