using System;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Services.Tests
{
    /// <summary>
    /// After a group or hierarchy update inserts or deletes rows, the rows still to refresh move with
    /// the sheet (UpdateReportGroupsService and ReportHierarchyService call this).
    /// </summary>
    public class ReportScopeHelperTests
    {
        [Theory]
        [InlineData("3 5", "4", "", "3 4 6")]       // a row inserted at 4 moves 5 down and is refreshed too
        [InlineData("3 5 7", "4 6", "", "3 4 6 7 9")]
        [InlineData("3 5 7", "", "4", "3 4 6")]     // a row deleted at 4 moves 5 and 7 up
        [InlineData("3 5 7", "", "5", "3 6")]       // a deleted scope row leaves the scope
        [InlineData("3 5 7", "", "4 6", "3 4 5")]
        public void ScopeRowsFollowInsertedAndDeletedRows(string scopeRows, string inserted, string removed, string expected)
        {
            var sheetId = Guid.NewGuid();
            var scope = new ReportScope(sheetId, Ints(scopeRows), true);

            var updated = ReportScopeHelper.UpdateScope(scope, Ints(inserted).Select(r => new CellAddress(r, 0)), Ints(removed).Select(r => new CellAddress(r, 0)));

            Assert.Equal(Ints(expected), updated.Rows);
            Assert.Equal(new[] { sheetId }, updated.SheetIds);
        }

        private static int[] Ints(string text) => text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
    }
}
