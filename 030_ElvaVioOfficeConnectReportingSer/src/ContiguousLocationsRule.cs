using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class ContiguousLocationsRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly string errorMessage;
        private readonly bool allowGaps;
        private readonly bool allowCellGaps;

        public ContiguousLocationsRule(IEnumerable<ILocationInfo> locations, string errorMessage, bool allowGaps)
            : this(locations, errorMessage, allowGaps, true)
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
            // An empty selection is valid, which keeps First() below from throwing.
            bool isValid = !this.locations.Any() || ValidCheck(locations);

            return new RuleResult() { IsValid = isValid, ErrorMessage = isValid ? null : errorMessage };
        }

        private bool ValidCheck(IEnumerable<ILocationInfo> locationInfo)
        {
            // The sort is by row only; OrderBy is stable, so cells within a row keep their input
            // order.
            var sortedLocations = locationInfo.Select(i => i.GetCellAddress()).OrderBy(a => a.Row); // this matches the order in which the locations list is populated

            var columns = new Dictionary<int, bool>();
            // With both kinds of gap allowed, column gap checks are skipped from the start.
            bool allowedGapsFound = this.allowGaps && this.allowCellGaps;

            // It used to be true that we could only sum (i.e. record the range containing the result for) a single row at a time, but not any more.
            // However, we did start recording elements in each column in a range for the single row, and we watch for gaps within that range.
            // the row in which we will be recording the sum goes at the bottom, so if in any row we find an empty column in which
            // we have recorded an element for an earlier row, that empty column would be a gap.  We allow gaps only in a selection of
            // labels, for the label blank mechanism.
            // we used to build this structure for each range, including calculating and dragging down, but ranges makes that unnecessary,
            // so we initialize it once here and reset it below.
            int[] columnsInSelection = null;

            // initialize row to the first row; that will always be the first one through, and will always be correct

            ElvaVio.OfficeConnect.Common.CellAddress firstCell = sortedLocations.First();
            // previousRow tracks the last row that started a new block; columns holds which
            // columns were seen in the current row.
            int currentRow = firstCell.Row;
            int previousRow = currentRow;

            foreach (var current in sortedLocations)
            {
                if (current.Row == currentRow)
                {
                    // The first row fixes the set of columns every later row must fall within.
                    columns[current.Column] = true;
                    continue;
                }

                // we are deliberately ignoring the empty columns within the element range
                // because they may contain delimiter characters, which would cause us to erroneously detect gaps and fail this rule.

                if (!columns.ContainsKey(current.Column))
                {
                    // found the gap we're looking for
                    return false;
                }

                // For example, rows 2 then 5 give 3 here, meaning two empty rows lie between them.
                int rowsBetween = current.Row - previousRow;

                if (rowsBetween > 0)
                {
                    // earlier test guarantees no non-ascending order is possible

                    if (rowsBetween > 1)
                    {
                        // Row gaps need allowGaps. Without allowCellGaps they are only accepted
                        // when the new row starts in column 0.
                        if (!this.allowGaps || (!this.allowCellGaps && current.Column != 0))
                        {
                            // gaps found
                            return false;
                        }
                    }

                    // check for incomplete range
                    if (columns.Any(c => !c.Value))
                    {
                        return false;
                    }

                    if (!allowedGapsFound)
                    {
                        // The column layout is tested for holes once, at the first row change, and
                        // then marked as checked.
                        if (ColumnsContainGaps())
                        {
                            return false;
                        }
                        else
                        {
                            allowedGapsFound = true;
                        }
                    }

                    // part of the technique explained above
                    if (columnsInSelection == null)
                    {
                        // The column set is captured once, after the first row, and later rows
                        // reset exactly these columns.
                        columnsInSelection = columns.Keys.ToArray();
                    }

                    foreach (int column in columnsInSelection)
                    {
                        columns[column] = false;
                    }

                    previousRow = current.Row;
                }

                columns[current.Column] = true;
            }

            // if we found allowed gaps, there are too many gaps, unless we have only one column
            bool columnsContainGaps = false;

            // When nothing has passed the column check yet, as with a single row, it is done here.
            if (!allowedGapsFound)
            {
                columnsContainGaps = ColumnsContainGaps();
            }

            // accept cases in which there are no gaps
            // or cases in which column gaps are allowed and the first column has no gaps,
            // or blank cells are allowed and this is not the first column
            if (allowCellGaps || !((previousRow != 0) && columnsContainGaps))
            {
                // or cases in which complex selections are allowed
                if (allowGaps || !columnsContainGaps)
                {
                    // or cases in which there are no blank cells
                    return !columns.Any(c => !c.Value);
                }
            }

            // Also reached when column holes exist and allowGaps is false.
            return false;

            bool ColumnsContainGaps()
            {
                // Zero or one column cannot have a hole. For example, keys {1,2,4} look for 2 and
                // then 3, and 3 is missing, so this returns true.
                if (columns.Count <= 1)
                {
                    return false;
                }

                int expected = columns.Keys.Min();
                for (int i = 1; i < columns.Count; i++)
                {
                    if (!columns.ContainsKey(++expected))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
