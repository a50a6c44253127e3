using System.Collections.Generic;
using System.Linq;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// An edit not yet submitted: the service answers it with the recalculated row and keeps it
    /// only once Submit uploads it.
    /// </summary>
    public sealed partial class PlanningAddInSessionTests
    {
        [Fact]
        public void Another_workbook_sees_an_edit_once_it_is_submitted()
        {
            this.session.OpenPlanningSheet("Revenue Plan", 100, "Sales", 2);
            Excel.Workbook editing = this.session.Application.ActiveWorkbook;
            // Service Revenue's February, its year total and those of the Revenue total row, and its March.
            string[] cells = { "C5", "N5", "C6", "N6", "D6" };
            string[] before = cells.Select(this.session.Cell).ToArray();
            this.Edit("C5", "2000", out List<ExcelPlanningCell> goods);
            AdaptiveSheet sheet = this.session.Sheet;
            sheet.BatchChange(() => sheet.SheetChangeController.HandleCellChange(Assert.Single(goods), true));

            // A second edit, Product Revenue's March, before Submit: the totals keep the first.
            this.Edit("D4", "150", out goods);
            sheet.BatchChange(() => sheet.SheetChangeController.HandleCellChange(Assert.Single(goods), true));
            string[] edited = cells.Select(this.session.Cell).ToArray();
            Assert.Equal(new[] { "134000", "309150", "150" }, edited.Skip(2));

            this.session.OpenPlanningSheet("Revenue Plan", 100, "Sales", 2);
            Excel.Workbook other = this.session.Application.ActiveWorkbook;
            Assert.Equal(before, cells.Select(this.session.Cell));
            editing.Activate();
            this.session.AddIn.DoSubmit();
            other.Activate();
            this.session.AddIn.doRefreshSheet();

            // The edit's answer recalculated the row's year total and the Revenue total row.
            Assert.All(new[] { 1, 2, 3 }, i => Assert.NotEqual(before[i], edited[i]));
            Assert.Equal(edited, cells.Select(this.session.Cell));

            // The tests share the service: Product Revenue's March goes back to its stored value.
            this.Edit("D4", "134000", out goods);
            sheet = this.session.Sheet;
            sheet.BatchChange(() => sheet.SheetChangeController.HandleCellChange(Assert.Single(goods), true));
            this.session.AddIn.DoSubmit();
        }

        [Fact]
        public void A_refresh_that_keeps_an_edit_shows_a_conflict_when_another_workbook_submitted_that_cell()
        {
            this.session.OpenPlanningSheet("Revenue Plan", 100, "Sales", 2);
            Excel.Workbook editing = this.session.Application.ActiveWorkbook;
            this.Edit("E5", "300", out List<ExcelPlanningCell> goods);
            AdaptiveSheet sheet = this.session.Sheet;
            sheet.BatchChange(() => sheet.SheetChangeController.HandleCellChange(Assert.Single(goods), true));

            this.session.OpenPlanningSheet("Revenue Plan", 100, "Sales", 2);
            this.Edit("E5", "400", out goods);
            AdaptiveSheet other = this.session.Sheet;
            other.BatchChange(() => other.SheetChangeController.HandleCellChange(Assert.Single(goods), true));
            this.session.AddIn.DoSubmit();
            editing.Activate();

            Assert.Contains("dialog \"Change Conflicts\":", this.session.Shown(() => this.session.AddIn.doRefreshSheet()));
        }
    }
}
