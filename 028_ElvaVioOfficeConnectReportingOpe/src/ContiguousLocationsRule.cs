/*
 * Checks that the selected locations form a block in which every row covers exactly the columns of
 * the first row, with optional tolerance for skipped rows and for gaps between those columns.
 * Addresses are sorted by row and scanned once. A per-column visited flag is checked and reset at
 * each row change. The column-gap test runs once, either at the first row change or at the end. An
 * empty selection passes without scanning.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public class ContiguousLocationsRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly string errorMessage;
        private readonly bool allowGaps;
        /// <summary>
        /// When false, a skipped row is tolerated only if the first address of the new row, in
        /// input order, is in column 0. A single-row selection with column gaps then fails unless
        /// that row is row 0.
        /// </summary>
        private readonly bool allowCellGaps;

        public ContiguousLocationsRule(IEnumerable<ILocationInfo> locations, string errorMessage, bool allowGaps) : this(locations, errorMessage, allowGaps, true)
        {
        }

        public ContiguousLocationsRule(IEnumerable<ILocationInfo> locations, string errorMessage, bool allowGaps, bool allowCellGaps)
        {
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.errorMessage = errorMessage;
            this.allowGaps = allowGaps;
            this.allowCellGaps = allowCellGaps;
        }

        public RuleResult IsValid()
        {
            // Any() guards ValidCheck, whose First() call needs at least one address.
            var valid = !locations.Any() || ValidCheck(locations);

            return new RuleResult
            {
                IsValid = valid, 
                ErrorMessage = valid ? null : errorMessage 
            };
        }

        private bool ValidCheck(IEnumerable<ILocationInfo> locationInfo)
        {
            // OrderBy is stable, so addresses in the same row keep their input order.
            IOrderedEnumerable<CellAddress> addresses = locationInfo.Select(i => LocationHelper.GetCellAddress(i))
                .OrderBy(a => a.Row);

            /*
                * While iterating we keep track of the coulmns in the current row in a dictionary. Each column in the row is set to visited.
                * If gaps aren't allowed, or we find a real gap, we can immediately terminate and return false.
                * At the end, check if any columns were missed and return appropriately
                */
            var columns = new Dictionary<int, bool>();
            // If gaps are allowed, we want to stop looking for ways to say it isn't valid
            var anyGapsChecked = (this.allowGaps && this.allowCellGaps);
            var firstRow = addresses.First().Row;
            var previousRow = firstRow;
            int[] columnKeys = null;
            foreach (var address in addresses)
            {
                if (address.Row == firstRow)
                {
                    columns[address.Column] = true;
                    continue;
                }

                // Only the first row adds keys, so a later row may not use a column the first row
                // lacks.
                if (!columns.ContainsKey(address.Column))
                {
                    return false;
                }

                // rowGap is positive only on the first address of a new row; later addresses in
                // the same row just mark their column below.
                var rowGap = address.Row - previousRow;
                if (rowGap > 0)
                {
                    if (rowGap > 1)
                    {
                        if (!this.allowGaps || (!this.allowCellGaps && address.Column != 0))
                        {
                            return false;
                        }
                    }

                    // Every column of the row just finished must be marked. Example: first-row
                    // columns {1,2} fail here when the next row holds only column 1 and a further
                    // row begins.
                    if (columns.Any(c => !c.Value))
                    {
                        return false;
                    }

                    if (!anyGapsChecked)
                    {
                        if (ColumnsContainGaps())
                        {
                            // If we find any gaps, complete the check
                            return false;
                        }
                        // Set gap check to complete
                        anyGapsChecked = true;
                    } 
                    if (columnKeys == null)
                    {
                        columnKeys = columns.Keys.ToArray();
                    }
                    foreach (var key in columnKeys)
                    {
                        columns[key] = false;
                    }

                    previousRow = address.Row;
                }

                columns[address.Column] = true;
            }
            var anyColumnGaps = false;
            if (!anyGapsChecked)
            {
                anyColumnGaps = ColumnsContainGaps();
            }
            // Column gaps are tested here only for a single-row selection that did not start with
            // both allowances. Example: row 5 with columns {2,4} and allowGaps false fails, since
            // column 3 is missing.
            if ((this.allowCellGaps || ((previousRow == 0) ||(!anyColumnGaps))) &&
                (this.allowGaps || !anyColumnGaps))
            {
                // The last row is checked here, because no row change follows it.
                return !columns.Any(c => !c.Value);
            }

            bool ColumnsContainGaps()
            {
                // Keys are unique, so n keys with minimum m have no gap exactly when m+1 through
                // m+n-1 are all present.
                if (columns.Count <= 1)
                {
                    return false;
                }

                var column = columns.Keys.Min();
                for (var i = 1; i < columns.Count; ++i )
                {
                    if (!columns.ContainsKey(++column))
                    {
                        return true;
                    }
                }

                return false;
            }
            return false;
        }

    }
}
