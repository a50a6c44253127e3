/*
 * Checks that ChangeList keys a sheet's pending edits by the row key given to AddChange, so edits
 * added under "61" with different row infos come back together, in order, from FindRow.
 */
using System.Linq;
using ElvaVio.OfficeConnect.Planning.Sheets;
using Xunit;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// How the add-in keeps a sheet's unsubmitted edits per row.
    /// </summary>
    public sealed class ChangeListTests
    {
        [Fact]
        public void Edits_to_a_row_at_its_uncategorized_level_and_at_the_level_itself_are_kept_together()
        {
            ChangeList changes = new ChangeList();
            changes.AddChange("61", new RowInfo("-12", "A61", null, null, null, false), new Change(null, "5", "4", new ColumnId("m1"), null, Change.ChangeType.gridCell));

            // Same key "61", but the level is "12" instead of "-12"; the test expects this edit
            // appended to the first one's row.
            changes.AddChange("61", new RowInfo("12", "A61", null, null, null, false), new Change(null, "6", "4", new ColumnId("m2"), null, Change.ChangeType.gridCell));

            Assert.Equal(new[] { "5", "6" }, changes.FindRow("61").Changes.Select(c => c.value));
        }
    }
}
