/*
 * Updates a report's row and column scope after whole rows or columns are inserted into or removed
 * from a sheet. UpdateScope copies and sorts the scope's indices, then asks ProcessCellAddresses
 * to split each change set into sorted row and column lists. UpdateIndices shifts the existing
 * indices past each change point, applying inserts before removals. The adjusted lists then become
 * a new ReportScope for the scope's sheets.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal static class ReportScopeHelper
    {
        public static ReportScope UpdateScope(ReportScope reportScope, IEnumerable<CellAddress> insertedCellAddresses, IEnumerable<CellAddress> removedCellAddresses)
        {
            if (reportScope == null)
            {
                throw new ArgumentNullException(nameof(reportScope));
            }

            if (insertedCellAddresses == null)
            {
                throw new ArgumentNullException(nameof(insertedCellAddresses));
            }

            if (removedCellAddresses == null)
            {
                throw new ArgumentNullException(nameof(removedCellAddresses));
            }

            // A scope with neither rows nor columns is returned as the same instance, even when
            // changes are supplied, so there is nothing to shift.
            if (reportScope.Rows.IsNullOrEmpty() && reportScope.Columns.IsNullOrEmpty())
            {
                return reportScope;
            }

            if (!insertedCellAddresses.Any() && !removedCellAddresses.Any())
            {
                return reportScope;
            }

            // Work on copies so the caller's scope is never modified; a null list becomes empty so
            // the later sorts and shifts need no null checks.
            List<int> rows = reportScope.Rows == null
                ? new List<int>()
                : reportScope.Rows.ToList();

            List<int> columns = reportScope.Columns == null
                ? new List<int>()
                : reportScope.Columns.ToList();

            // UpdateIndices walks the list in order against sorted change indices, so both sides
            // must be ascending before any shifting.
            rows.Sort();
            columns.Sort();

            var insertions = ProcessCellAddresses(insertedCellAddresses);
            var insertedRows = insertions.rows;
            var insertedColumns = insertions.columns;

            var removals = ProcessCellAddresses(removedCellAddresses);
            var removedRows = removals.rows;
            var removedColumns = removals.columns;

            if (insertedRows.Count > 0)
            {
                // Existing indices are shifted first and the inserted indices added afterwards, so
                // the new entries are not shifted by their own insertion; for example rows [2,5]
                // with row 3 inserted become [2,6], then [2,3,6].
                UpdateIndices(rows, insertedRows, true);
                rows.AddRange(insertedRows);
                rows.Sort();
            }

            if (insertedColumns.Count > 0)
            {
                UpdateIndices(columns, insertedColumns, true);
                columns.AddRange(insertedColumns);
                columns.Sort();
            }

            if (removedRows.Count > 0)
            {
                // Removed indices are dropped before shifting so only surviving entries move; for
                // example rows [2,5,8] with row 5 removed become [2,8], then [2,7].
                foreach (var index in removedRows)
                {
                    rows.Remove(index);
                }

                UpdateIndices(rows, removedRows, false);
            }

            if (removedColumns.Count > 0)
            {
                foreach (var index in removedColumns)
                {
                    columns.Remove(index);
                }

                UpdateIndices(columns, removedColumns, false);
            }

            // Without sheet ids the adjusted indices are discarded and an empty scope is returned.
            if (reportScope.SheetIds == null)
            {
                return new ReportScope();
            }

            // Auto adjusted only supports a single emphasized sheet
            if (reportScope.SheetIds.HasOnlyOneItem())
            {
                // Rows take precedence: columns are kept only when no rows remain, and the flag is
                // true for rows and false for columns.
                if (rows.Count > 0)
                {
                    return new ReportScope(reportScope.SheetIds.Single(), rows, true);
                }

                if (columns.Count > 0)
                {
                    return new ReportScope(reportScope.SheetIds.Single(), columns, false);
                }
            }

            // Several sheets, or a single sheet with no indices left, keep only the sheet ids.
            return new ReportScope(reportScope.SheetIds);
        }

        /// <summary>
        /// Returns sorted row and column lists; a change that is neither a whole row nor a whole
        /// column throws, so the caller gets no partial result.
        /// </summary>
        private static (List<int> rows, List<int> columns) ProcessCellAddresses(IEnumerable<CellAddress> cellAddresses)
        {
            // split out row / column indices sorted in ascending order
            var rows = new List<int>();
            var columns = new List<int>();
            foreach (var cellAddress in cellAddresses.OrderBy(c => c))
            {
                if (cellAddress.IsColumn)
                {
                    columns.Add(cellAddress.Column);
                }
                else if (cellAddress.IsRow)
                {
                    rows.Add(cellAddress.Row);
                }
                else
                {
                    throw new InvalidOperationException(
                        "Added locations from the update report groups action shouldn't include cell addresses.");
                }
            }

            return (rows, columns);
        }

        /// <summary>
        /// Shifts each existing index by one step per change at or below it, up for inserts and
        /// down for removals. Example insert of [1,3] into [4]: 4 becomes 5 at offset 1, passes 3,
        /// so the offset grows to 2 and the value becomes 6.
        /// </summary>
        private static void UpdateIndices(
            List<int> existingIndices,
            List<int> changeIndices,
            bool isInsert)
        {
            // With no existing indices there is nothing to shift, which also means the change list
            // is never read when it might be empty.
            if (existingIndices.Count == 0)
            {
                return;
            }

            // Track the changes
            int changesIndex = 0;
            int changesStart = changeIndices[0];
            // changesEnd holds the next change index, so the span from changesStart to changesEnd
            // is where the current offset applies.
            int changesEnd = changeIndices.Count > 1 ? changeIndices[1] : changeIndices[0];
            bool hasMoreChanges = changeIndices.Count > changesIndex + 1;

            int step = isInsert ? 1 : -1;
            int offset = step;

            for (int i = 0; i < existingIndices.Count; i++)
            {
                int currentValue = isInsert ? existingIndices[i] + offset : existingIndices[i];
                if (currentValue > changesStart)
                {
                    // If the current value is within a new range, increment our detected ranges
                    if (hasMoreChanges && currentValue >= changesEnd)
                    {
                        // Several changes can be passed at once, so the loop advances until the
                        // value lies below the next change or none remain, adding one step to the
                        // offset for each change passed.
                        while (hasMoreChanges && currentValue >= changesEnd)
                        {
                            changesIndex++;
                            changesStart = changesEnd;

                            hasMoreChanges = changeIndices.Count > changesIndex + 1;
                            offset += step;

                            // On deletes, the item we're evaluating has already been removed.  In order to
                            // evaluate the "next" item, we need to modify currentValue to ignore this.
                            currentValue += isInsert ? step : 0;

                            if (hasMoreChanges)
                            {
                                changesEnd = changeIndices[changesIndex + 1];
                            }
                        }
                    }

                    if (currentValue >= changesStart)
                    {
                        existingIndices[i] += offset;
                    }
                }
            }
        }
    }
}
