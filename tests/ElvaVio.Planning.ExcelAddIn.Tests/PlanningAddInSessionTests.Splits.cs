using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// An account split on Revenue Plan at level Sales: added and edited through the add-in's split
    /// controller and its edit handling, submitted and loaded again.
    /// </summary>
    public sealed partial class PlanningAddInSessionTests
    {
        [Fact]
        public void A_split_added_and_edited_recalculates_the_totals_and_is_stored_at_submit()
        {
            this.session.OpenPlanningSheet("Revenue Plan", 100, "Sales", 2);
            AdaptiveSheet sheet = this.session.Sheet;
            Assert.NotNull(sheet.SplitController.AddSplit(sheet.AccountTree.lookupNodeByAid("A4100"), "North"));

            // North (row 5) took over Product Revenue's values; its Total is row 6, Revenue's row 8.
            this.Edit("B5", "1000", out List<ExcelPlanningCell> goods);
            sheet.BatchChange(() => sheet.SheetChangeController.HandleCellChange(Assert.Single(goods), true));
            string[] cells = { "A5", "B5", "B6", "N6", "B8" };
            string[] edited = cells.Select(c => this.session.Cell(c).Trim()).ToArray();
            Assert.Equal(new[] { "North", "1000", "1000", "267000", "46000" }, edited);

            this.session.AddIn.DoSubmit();
            this.session.OpenPlanningSheet("Revenue Plan", 100, "Sales", 2);
            Assert.Equal(edited, cells.Select(c => this.session.Cell(c).Trim()));

            // The tests share the service: the split goes, and Product Revenue's January is stored again.
            sheet = this.session.Sheet;
            sheet.SplitController.DeleteSplit(sheet.xlRowToAcctRow(5));
            this.Edit("B4", "130000", out goods);
            sheet.BatchChange(() => sheet.SheetChangeController.HandleCellChange(Assert.Single(goods), true));
            this.session.AddIn.DoSubmit();
        }
    }
}
