using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Operations.Validations.Apply;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Operations.Tests
{
    /// <summary>
    /// The rules that ApplyReportCriteriaOperation runs before elements are put on a sheet.
    /// Locations are written as "r3" (row 3), "c2" (column 2) or "1:2" (cell at row 1, column 2).
    /// </summary>
    public class ApplyRulesTests
    {
        private static readonly SheetInfo Sheet = new SheetInfo(Guid.NewGuid(), 1, "Report");

        internal static ILocationInfo Parse(string location)
        {
            if (location[0] == 'r')
            {
                return new RowLocationInfo(int.Parse(location.Substring(1)), Sheet, "Book1");
            }

            if (location[0] == 'c')
            {
                return new ColumnLocationInfo(int.Parse(location.Substring(1)), Sheet, "Book1");
            }

            var parts = location.Split(':');
            return new CellLocationInfo(new CellAddress(int.Parse(parts[0]), int.Parse(parts[1])), Sheet, "Book1", LocationInfo.DefaultLocationCategory);
        }

        internal static List<ILocationInfo> Parse(params string[] locations) => locations.Select(Parse).ToList();

        private static ApplyActionInput Input(string locations, int total = 1, int nonSelectable = 0, int allowMultiple = 0, int preventMultiple = 0, int groupElements = 0)
        {
            var input = new ApplyActionInput
            {
                TotalCount = total,
                NonSelectableItemCount = nonSelectable,
                AllowMultiplePerCoordinateCount = allowMultiple,
                PreventMultiplePerCoordinateCount = preventMultiple,
                GroupElementCount = groupElements,
            };
            input.Locations.AddRange(Parse(locations.Split(' ')));
            input.TotalLocationCount = input.Locations.Count;
            return input;
        }

        [Theory]
        [InlineData("1:1 1:2 1:3", 2, false)]   // three cells, two elements
        [InlineData("1:1 1:2 1:3", 3, true)]    // one element a cell
        [InlineData("1:1", 5, true)]            // one cell takes them all
        [InlineData("r1 r2 r3", 2, true)]       // rows are not checked
        public void CellSelectionMatchesElementsToCells(string locations, int elements, bool valid)
        {
            Assert.Equal(valid, new CellSelectionRule(Input(locations, total: elements)).IsValid().IsValid);
        }

        [Theory]
        [InlineData("r1", 0, 0, 0, 0, false)]     // nothing chosen
        [InlineData("r1", 2, 1, 0, 0, false)]     // a placeholder is chosen
        [InlineData("r1 r2", 2, 0, 1, 1, false)]  // allow and prevent mixed
        [InlineData("r1", 2, 0, 1, 1, true)]      // ... except one of each on one row
        [InlineData("r1", 2, 0, 0, 2, false)]     // two "one per coordinate" items on one row
        [InlineData("r1 r2", 2, 0, 0, 2, true)]   // ... on two rows
        [InlineData("r1", 3, 0, 3, 0, true)]
        public void TreeItemSelection(string locations, int total, int nonSelectable, int allow, int prevent, bool valid)
        {
            Assert.Equal(valid, new TreeItemSelectionRule(Input(locations, total, nonSelectable, allow, prevent)).IsValid().IsValid);
        }

        [Theory]
        [InlineData("r4", 1, true)]
        [InlineData("r4 r5", 1, false)]   // a group goes to one row
        [InlineData("4:2", 1, false)]     // ... and not to a cell
        [InlineData("4:2 4:3", 0, true)]  // no group elements: no check
        public void GroupElementsGoToOneRow(string locations, int groupElements, bool valid)
        {
            Assert.Equal(valid, new GroupElementRule(Input(locations, groupElements: groupElements)).IsValid().IsValid);
        }

        [Theory]
        [InlineData("r1 r2", true)]
        [InlineData("c1 c2", true)]
        [InlineData("r1 c2", false)]
        [InlineData("r1 1:1", false)]
        public void LocationsShareOneType(string locations, bool valid)
        {
            Assert.Equal(valid, new LocationTypeValidationRule(Parse(locations.Split(' '))).IsValid().IsValid);
        }

        [Theory]
        // selection, group action, entities, last used row, last used column, expected (sheet of 100 rows, 50 columns)
        [InlineData("r1 r2 r3", false, 10, 0, 0, true)]     // 7 more rows below row 3
        [InlineData("r90 r91 r92", false, 10, 0, 0, true)]  // row 92 + 7 = 99
        [InlineData("r95 r96 r97", false, 10, 0, 0, false)] // row 97 + 7 = 104
        [InlineData("c40 c41", false, 11, 0, 0, true)]      // column 41 + 9 = 50
        [InlineData("c40 c41", false, 12, 0, 0, false)]     // column 41 + 10 = 51
        [InlineData("r99", false, 10, 0, 0, true)]          // one row outside a group: no limit
        [InlineData("r50", true, 10, 95, 0, false)]         // a group also needs room after the last used row
        [InlineData("r50", true, 10, 80, 0, true)]
        public void RowOrColumnLimits(string locations, bool isGroupAction, int entities, int lastUsedRow, int lastUsedColumn, bool valid)
        {
            var rule = new RowOrColumnLimitsExceededRule(Parse(locations.Split(' ')), isGroupAction, entities, lastUsedRow, lastUsedColumn, maxRows: 100, maxColumns: 50);
            Assert.Equal(valid, rule.IsValid().IsValid);
        }
    }
}
