/*
 * Produces report cells and their addresses for a sheet by crossing its row parts with its column
 * parts and merging in its cell parts. Both GetReportCells overloads gather row, column and cell
 * parts from the sheet's ReportSheetDefinition and pass them to GetReportCellsCore. The second
 * overload swaps either the rows or the columns for the given changed locations.
 * GetReportCellsCore lazily yields one cell per row-column crossing whose type is not None, and
 * then one for each leftover cell part that has content. GetReportCellAddresses yields only
 * addresses: explicit cell locations, cell parts lying in listed rows or columns, and crossings of
 * listed rows or columns with the sheet's parts. GetReportCellType picks criteria, label or none
 * from each part's content and label flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// An object that providers a collection of <see cref="ReportCell"/> across the sheet.
    /// </summary>
    public class ReportCellProvider : IReportCellProvider
    {
        /// <summary>
        /// Pairs a part with its cell address. Part can be null when an address is built from a
        /// changed location that has no matching existing part.
        /// </summary>
        private class LocationAndPartInfo
        {
            public ReportPart Part { get; }

            public CellAddress CellAddress { get; }

            /// <summary>
            /// Derives the address from the part's own location, so the part must not be null here.
            /// </summary>
            public LocationAndPartInfo(ReportPart part) : this(part, LocationHelper.GetCellAddress(part.Location))
            {
            }

            public LocationAndPartInfo(ReportPart part, CellAddress cellAddress)
            {
                this.Part = part;
                this.CellAddress = cellAddress;
            }
        }

        /// <summary>
        /// Provides a collection of <see cref="ReportCell"/> which represents the data for of each cell on the sheet.
        /// </summary>
        /// <param name="sheet">Instance of <see cref="Sheet"/> class.</param>
        /// <returns>Collection of <see cref="ReportCell"/>.</returns>
        public IEnumerable<ReportCell> GetReportCells(Sheet sheet)
        {
            // Arguments are checked as soon as the method is called, because this method is not an
            // iterator; the cells themselves are only produced when the result of
            // GetReportCellsCore is enumerated.
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            if (sheetDefinition == null)
            {
                return Enumerable.Empty<ReportCell>();
            }

            // Select is deferred, so the LocationAndPartInfo wrappers are created only when
            // GetReportCellsCore builds its dictionaries.
            IEnumerable<LocationAndPartInfo> rows =
                sheetDefinition.GetParts(LocationInfo.RowLocationInfoIdentity).Select(p => new LocationAndPartInfo(p));

            IEnumerable<LocationAndPartInfo> columns =
                sheetDefinition.GetParts(LocationInfo.ColumnLocationInfoIdentity).Select(p => new LocationAndPartInfo(p));

            IEnumerable<ReportPart> cells = sheetDefinition.GetParts(LocationInfo.CellLocationInfoIdentity);

            return GetReportCellsCore(rows, columns, cells);
        }

        /// <summary>
        /// Get report cells starting from specific locations.
        /// </summary>
        /// <param name="sheet">Sheet to get the <see cref="ReportPart"/>.</param>
        /// <param name="locations">Locations to get <see cref="ReportPart"/>.</param>
        /// <param name="existingParts">Cell parts including others.</param>
        /// <returns>The <see cref="ReportCell"/> collection.</returns>
        public IEnumerable<ReportCell> GetReportCells(
            Sheet sheet,
            IEnumerable<ILocationInfo> locations,
            IEnumerable<ReportPart> existingParts)
        {
            Throw.IfNull(sheet, nameof(sheet));
            // locations must also be non-empty, so the loop below always sets locationInfoIdentity
            // at least once.
            Throw.IfNullOrEmpty(locations, nameof(locations));
            Throw.IfNull(existingParts, nameof(existingParts));

            ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            if (sheetDefinition == null)
            {
                return Enumerable.Empty<ReportCell>();
            }

            var changedRowsAndColumns = new List<LocationAndPartInfo>();
            // Only the cell parts that intersect the changed locations are used, instead of every
            // cell part on the sheet.
            IEnumerable<ReportPart> intersectingCellParts = sheetDefinition.GetCellParts(locations);

            // We will retrieve all the row and column parts which intersects at this locations.
            LocationInfoIdentity locationInfoIdentity = null;
            // Keyed by cell address, so two existing parts at the same address make ToDictionary
            // throw.
            var existingCellParts = existingParts.ToDictionary(p => p.Location.GetCellAddress());
            var allChangedLocations = new HashSet<CellAddress>(locations.Select(LocationHelper.GetCellAddress));
            foreach (ILocationInfo location in locations)
            {
                // The first location fixes the expected identity, and any later location with a
                // different identity raises InvalidOperationException during this call.
                LocationInfoIdentity identity = location.TargetIdentity;

                // Ensure if we are operating either on rows, columns, cells.
                if (locationInfoIdentity == null)
                {
                    locationInfoIdentity = identity;
                }
                else if (!locationInfoIdentity.Equals(identity))
                {
                    throw new InvalidOperationException("All locations should be of the same type");
                }

                CellAddress cellAddress = location.GetCellAddress();
                // If no existing part is found, existingPart stays null. GetReportCellType then
                // returns None for that row or column unless a cell part with content sits at the
                // crossing.
                existingCellParts.TryGetValue(cellAddress, out var existingPart);
                var part = new LocationAndPartInfo(existingPart, cellAddress);
                changedRowsAndColumns.Add(part);
            }

            IEnumerable<LocationAndPartInfo> rows;
            IEnumerable<LocationAndPartInfo> columns;
            // For row locations, the changed entries act as the rows and are crossed with every
            // column part on the sheet. Any other identity, including cells, treats the changed
            // entries as columns and crosses them with every row part.
            if (locationInfoIdentity == LocationInfo.RowLocationInfoIdentity)
            {
                rows = changedRowsAndColumns;
                columns = sheetDefinition.GetParts(LocationInfo.ColumnLocationInfoIdentity)
                    .Select(p => new LocationAndPartInfo(p));
            }
            else
            {
                rows = sheetDefinition.GetParts(LocationInfo.RowLocationInfoIdentity)
                    .Select(p => new LocationAndPartInfo(p));
                columns = changedRowsAndColumns;
            }

            return GetReportCellsCore(rows, columns, intersectingCellParts);
        }

        private static IEnumerable<ReportCell> GetReportCellsCore(
            IEnumerable<LocationAndPartInfo> rows,
            IEnumerable<LocationAndPartInfo> columns,
            IEnumerable<ReportPart> cells)
        {
            // Rows are keyed by row number and columns by column number, so two row parts on one
            // row, two column parts on one column, or two cell parts at one address make
            // ToDictionary throw when enumeration starts.
            Dictionary<CellAddress, ReportPart> cellParts = cells.ToDictionary(p => p.Location.GetCellAddress());
            Dictionary<int, LocationAndPartInfo> rowParts = rows.ToDictionary(p => p.CellAddress.Row);
            Dictionary<int, LocationAndPartInfo> columnParts = columns.ToDictionary(p => p.CellAddress.Column);

            // Every row is tried against every column. For example, rows 2 and 3 with columns 4
            // and 5 give the candidates (2,4), (2,5), (3,4) and (3,5).
            foreach (LocationAndPartInfo rowPart in rowParts.Values)
            {
                foreach (LocationAndPartInfo columnPart in columnParts.Values)
                {
                    var cellAddress = new CellAddress(rowPart.CellAddress.Row, columnPart.CellAddress.Column);

                    PartSuppressions cellSuppressions = null;
                    bool hasReportDefinition = false;
                    if (cellParts.TryGetValue(cellAddress, out ReportPart cellPart))
                    {
                        hasReportDefinition = true;
                        // Removing the matched cell part leaves only cell parts outside the
                        // row-column grid for the second loop, so no address is yielded twice.
                        cellParts.Remove(cellAddress);
                        cellSuppressions = cellPart?.Suppressions;
                    }

                    // A cell part with content decides the type by itself; otherwise the row and
                    // column parts decide it.
                    ReportCellType intersectionType = GetReportCellType(cellPart, rowPart.Part, columnPart.Part);
                    if (intersectionType == ReportCellType.None)
                    {
                        continue;
                    }

                    // The ReportCell constructor throws ArgumentException if the crossing's row or
                    // column is zero, and the exception appears while the caller is enumerating.
                    yield return new ReportCell(cellAddress, intersectionType, hasReportDefinition)
                    {
                        RowSuppressions = rowPart.Part?.Suppressions,
                        ColumnSuppressions = columnPart.Part?.Suppressions,
                        CellSuppressions = cellSuppressions,
                    };
                }
            }

            // These cell parts lie where no row or column pair crossed. Parts without content are
            // skipped.
            foreach (ReportPart interceptedCell in cellParts.Values)
            {
                if (interceptedCell.Content == null)
                {
                    continue;
                }

                CellAddress intersectingCell = interceptedCell.Location.GetCellAddress();
                // The cell may have no row or no column part, so TryGetValue can leave either one
                // null; hence the null-conditional access below.
                rowParts.TryGetValue(intersectingCell.Row, out LocationAndPartInfo rowPart);
                columnParts.TryGetValue(intersectingCell.Column, out LocationAndPartInfo columnPart);
                ReportCellType reportCellType = GetReportCellType(interceptedCell, rowPart?.Part, columnPart?.Part);
                if (reportCellType == ReportCellType.None)
                {
                    continue;
                }

                // Passes true for the cell-level flag, because every cell reaching this point came
                // from a cell part.
                yield return new ReportCell(intersectingCell, reportCellType, true)
                {
                    RowSuppressions = rowPart?.Part?.Suppressions,
                    ColumnSuppressions = columnPart?.Part?.Suppressions,
                    CellSuppressions = interceptedCell.Suppressions,
                };
            }
        }

        /// <summary>
        /// Gets the report cell addresses from the sheet. This method should be used when we want to retrieve report cell addresses from saved locations.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="locations">The locations identifying the cell addresses to retrieve.</param>
        public IEnumerable<CellAddress> GetReportCellAddresses(Sheet sheet, IEnumerable<Location> locations)
        {
            // Validation runs as soon as the method is called; the addresses themselves are
            // produced lazily by GetReportCellAddressesCore.
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            return GetReportCellAddressesCore(sheet, locations);
        }

        private static IEnumerable<CellAddress> GetReportCellAddressesCore(Sheet sheet, IEnumerable<Location> locations)
        {
            // A sheet without a report definition yields no addresses.
            ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            if (sheetDefinition == null)
            {
                yield break;
            }

            var rows = new List<int>();
            var columns = new List<int>();
            var addressAdded = new HashSet<CellAddress>();
            // An address with column 0 stands for a whole row, and one with row 0 stands for a
            // whole column. For example, (5,0) adds row 5 and (0,3) adds column 3.
            foreach (Location location in locations)
            {
                CellAddress address = LocationHelper.GetCellAddress(location);

                // Going through all locations.
                // Add locations with size (n, 0) to row list.
                if (address.Column == 0)
                {
                    rows.Add(address.Row);
                    continue;
                }

                // Add locations with size (0, n) to column list.
                if (address.Row == 0)
                {
                    columns.Add(address.Column);
                    continue;
                }

                // Add Cell address.
                addressAdded.Add(address);
                // Explicit cell addresses are yielded as they come and recorded, so the later
                // steps skip them.
                yield return address;
            }

            // Intersecting CellParts will be all of the CellParts from the rows and columns.
            foreach (ReportPart part in GetIntersectingCellParts(sheetDefinition, rows, columns))
            {
                var cellAddress = LocationHelper.GetCellAddress(part.Location);
                // Cell parts in the given rows or columns are marked as added and yielded once.
                if (addressAdded.Add(cellAddress))
                {
                    yield return cellAddress;
                }
            }

            // Get all of the Rows with specific rows.
            if (rows.Count > 0 || columns.Count > 0)
            {
                // Each listed row is crossed with the column of every column part. For example,
                // row 5 with column parts at columns 2 and 4 gives (5,2) and (5,4), minus
                // addresses already recorded.
                foreach (int row in rows)
                {
                    // GetParts queries the sheet definition again for each listed row.
                    foreach (ReportPart part in GetParts(sheetDefinition, LocationInfo.ColumnLocationInfoIdentity))
                    {
                        var newAddress = new CellAddress(row, LocationHelper.GetCellAddress(part.Location).Column);

                        if (addressAdded.Contains(newAddress))
                        {
                            continue;
                        }

                        yield return newAddress;
                    }
                }

                // Each listed column is crossed with the row of every row part, following the same
                // rule as the rows above.
                foreach (int column in columns)
                {
                    foreach (ReportPart part in GetParts(sheetDefinition, LocationInfo.RowLocationInfoIdentity))
                    {
                        var newAddress = new CellAddress(LocationHelper.GetCellAddress(part.Location).Row, column);

                        if (addressAdded.Contains(newAddress))
                        {
                            continue;
                        }

                        yield return newAddress;
                    }
                }
            }
        }

        private static IEnumerable<ReportPart> GetIntersectingCellParts(
            ReportSheetDefinition sheetDefinition,
            IEnumerable<int> rows, IEnumerable<int> columns)
        {
            // An empty input gives a null set, and a null set matches nothing in the test below.
            var columnsSet = !columns.IsNullOrEmpty() ? new HashSet<int>(columns) : null;
            var rowsSet = !rows.IsNullOrEmpty() ? new HashSet<int>(rows) : null;

            // If no Rows or Columns were specified then return nothing as we will get
            // all the CellParts when we use the whole position.
            if (columnsSet == null && rowsSet == null)
            {
                // With neither rows nor columns listed, no cell part counts as intersecting.
                yield break;
            }

            // Get all parts and see if they intersect with rows/columns.
            foreach (ReportPart part in GetParts(sheetDefinition, LocationInfo.CellLocationInfoIdentity))
            {
                CellAddress address = LocationHelper.GetCellAddress(part.Location);
                // A part is kept if its column is in the column set or its row is in the row set.
                // For example, with rows {5} and no columns, a part at (5,3) is kept and one at
                // (6,3) is skipped.
                if (!(columnsSet?.Contains(address.Column) ?? false) && !(rowsSet?.Contains(address.Row) ?? false))
                {
                    continue;
                }

                // Return intersecting cell parts.
                yield return part;
            }
        }

        /// <summary>
        /// Wraps the definition's GetParts in an iterator, so the query runs only when enumeration
        /// starts and runs again on each enumeration.
        /// </summary>
        private static IEnumerable<ReportPart> GetParts(ReportSheetDefinition sheetDefinition, LocationInfoIdentity locationInfoIdentity)
        {
            foreach (ReportPart part in sheetDefinition.GetParts(locationInfoIdentity))
            {
                yield return part;
            }
        }

        /// <summary>
        /// A cell part with content gives Criteria, or Label if it is a label. Otherwise both the
        /// row and the column part need content, or the result is None. A label row with a
        /// non-label column gives Label, and two labels give None. Two non-labels give Criteria,
        /// and a non-label row with a label column gives Label.
        /// </summary>
        private static ReportCellType GetReportCellType(ReportPart cellPart, ReportPart rowPart, ReportPart columnPart)
        {
            if (cellPart?.Content != null)
            {
                if (cellPart.IsLabel == false)
                {
                    return ReportCellType.Criteria;
                }

                return ReportCellType.Label;
            }

            if (rowPart?.Content == null || columnPart?.Content == null)
            {
                return ReportCellType.None;
            }

            bool isRow = rowPart.IsLabel;
            bool isColumn = columnPart.IsLabel;
            if (isRow)
            {
                if (isColumn == false)
                {
                    return ReportCellType.Label;
                }

                return ReportCellType.None;
            }

            if (isColumn == false)
            {
                return ReportCellType.Criteria;
            }

            return ReportCellType.Label;
        }
    }
}
