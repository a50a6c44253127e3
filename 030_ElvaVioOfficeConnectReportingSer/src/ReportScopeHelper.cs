/*
 * Recomputes a report scope after whole rows or columns are inserted into or removed from a sheet.
 * UpdateScope copies and sorts the scope's row and column indices and splits each change set into
 * row and column indices through ProcessCellAddresses. It then calls UpdateIndices to shift the
 * existing indices, before adding the inserted ones or after dropping the removed ones. The result
 * is narrowed to a row or column set only when the scope has exactly one sheet; otherwise only the
 * sheet ids carry over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    internal static class ReportScopeHelper
    {
        /// <summary>
        /// Returns the input object itself when it has no rows and no columns, or when both change
        /// sets are empty; otherwise it builds a new ReportScope. Insertions are applied before
        /// removals, so removed indices are read against the layout that already includes the
        /// inserts.
        /// </summary>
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

            if (reportScope.Rows.IsNullOrEmpty() && reportScope.Columns.IsNullOrEmpty())
            {
                return reportScope;
            }

            if (!insertedCellAddresses.Any() && !removedCellAddresses.Any())
            {
                return reportScope;
            }

            var scopeRows = reportScope.Rows == null ? new List<int>() : reportScope.Rows.ToList<int>();
            var scopeColumns = reportScope.Columns == null ? new List<int>() : reportScope.Columns.ToList<int>();
            // UpdateIndices walks the scope in step with the changes, so both lists must be
            // ascending before it runs.
            scopeRows.Sort();
            scopeColumns.Sort();

            var addedRows = new List<int>();
            var addedColumns = new List<int>();
            (addedRows, addedColumns) = ProcessCellAddresses(insertedCellAddresses);

            var removedRows = new List<int>();
            var removedColumns = new List<int>();
            (removedRows, removedColumns) = ProcessCellAddresses(removedCellAddresses);

            if (addedRows.Count > 0)
            {
                UpdateIndices(scopeRows, addedRows, true);
                scopeRows.AddRange(addedRows);
                scopeRows.Sort();
            }

            if (addedColumns.Count > 0)
            {
                UpdateIndices(scopeColumns, addedColumns, true);
                scopeColumns.AddRange(addedColumns);
                scopeColumns.Sort();
            }

            if (removedRows.Count > 0)
            {
                // List.Remove drops only the first matching entry, so an index listed twice in the
                // scope keeps one copy.
                foreach (var removed in removedRows)
                {
                    scopeRows.Remove(removed);
                }

                // Runs after the matching entries are gone, so only surviving indices shift down;
                // for example, scope [2, 3, 5, 9] with removals [3, 6] becomes [2, 4, 7].
                UpdateIndices(scopeRows, removedRows, false);
            }

            if (removedColumns.Count > 0)
            {
                foreach (var removed in removedColumns)
                {
                    scopeColumns.Remove(removed);
                }

                UpdateIndices(scopeColumns, removedColumns, false);
            }

            if (reportScope.SheetIds == null)
            {
                return new ReportScope();
            }

            // If there's exactly one sheet, try to return only the specific row/column
            if (reportScope.SheetIds.HasOnlyOneItem())
            {
                // Rows take precedence: when both rows and columns remain, the column indices are
                // left out of the result.
                if (scopeRows.Count > 0)
                {
                    return new ReportScope(reportScope.SheetIds.Single(), scopeRows, true);
                }

                if (scopeColumns.Count > 0)
                {
                    return new ReportScope(reportScope.SheetIds.Single(), scopeColumns, false);
                }
            }

            return new ReportScope(reportScope.SheetIds);
        }

        /// <summary>
        /// Splits whole-row and whole-column addresses into row and column index lists, in the
        /// order given by CellAddress's own comparison. A plain cell address throws
        /// InvalidOperationException before the caller has built any new scope.
        /// </summary>
        private static (List<int> newRows, List<int> newColumns) ProcessCellAddresses(IEnumerable<CellAddress> cellAddresses)
        {
            var rows = new List<int>();
            var columns = new List<int>();
            // This SHOULD hold no matter how many sheets the cells are associated with
            foreach (var address in cellAddresses.OrderBy(c => c))
            {
                if (address.IsColumn)
                {
                    columns.Add(address.Column);
                }
                else if (address.IsRow)
                {
                    rows.Add(address.Row);
                }
                else
                {
                    // The actions that call this should only be manipulating rows and columns
                    throw new InvalidOperationException("Added locations from the update report groups action shouldn't include cell addresses.");
                }
            }

            return (rows, columns);
        }

        /// <summary>
        /// Shifts each entry of the sorted existingIndices in place by one delta for every change
        /// it reaches; changes must be non-empty and ascending. Inserts are compared using the
        /// already shifted index, because inserted positions are counted after insertion. For
        /// example, existing [2, 5, 9] with inserts [3, 6]: 2+1=3 is not above 3, so 2 stays; 5+1=6
        /// passes 3 and reaches 6, so 5 becomes 7; 9 becomes 11.
        /// </summary>
        private static void UpdateIndices(List<int> existingIndices, List<int> changes, bool isInsert)
        {
            if (existingIndices.Count == 0)
            {
                return;
            }

            // To make the below loop a little easier to read
            // In the below loop, we want to update an index if it is greater
            // than all of the changes seen, but less than the next change.
            var changeIndex = 0;
            var change = changes[0];
            var nextChange = changes.Count > 1 ? changes[1] : changes[0];
            var hasNextChange = changes.Count > changeIndex + 1;

            var updateDelta = isInsert ? 1 : -1;
            var cumulativeUpdateDelta = updateDelta;

            for (int i = 0; i < existingIndices.Count; i++)
            {
                // Removals compare the unshifted index, since removed positions refer to the
                // layout before anything was taken out.
                var currentIndex = isInsert ? existingIndices[i] + cumulativeUpdateDelta : existingIndices[i];
                if (currentIndex > change)
                {
                    if (hasNextChange && currentIndex >= nextChange)
                    {
                        // Fast forward to get to the next change we haven't passed yet
                        while (hasNextChange && currentIndex >= nextChange)
                        {
                            // Each change the index reaches adds another delta. For inserts,
                            // currentIndex moves as well, so later changes are compared against
                            // the further shifted position.
                            changeIndex++;
                            change = nextChange;
                            hasNextChange = changes.Count > changeIndex + 1;
                            cumulativeUpdateDelta += updateDelta;
                            // This makes it easier to know what to ultimately add to currentIndex and existingIndices[i]
                            currentIndex += isInsert ? updateDelta : 0;
                            if (hasNextChange)
                            {
                                nextChange = changes[changeIndex + 1];
                            }
                        }
                    }

                    if (currentIndex >= change)
                    {
                        existingIndices[i] += cumulativeUpdateDelta;
                    }
                }
            }
        }
    }
}
