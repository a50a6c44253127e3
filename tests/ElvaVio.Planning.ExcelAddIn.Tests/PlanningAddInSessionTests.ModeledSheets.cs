using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// The modeled sheet Expense Records, whose rows are records with dimension values.
    /// </summary>
    public sealed partial class PlanningAddInSessionTests
    {
        [Fact]
        public void A_row_added_to_the_modeled_sheet_is_submitted_with_the_region_entered_and_shows_after_a_reload()
        {
            this.session.OpenPlanningSheet("Expense Records", 104, "Plant North", 4);
            AdaptiveSheet sheet = this.session.Sheet;

            // A Region cell offers the Region values (as Select Dimension lists them) and refuses a Product Line code.
            Assert.Equal(new[] { "AM", "EU" }, sheet.GetValidDimensionValuesForCell(sheet.GetPlanningCell(new CellAddress(3, 1))).Select(v => v.Code));
            Assert.Contains("Enter a valid drop-down value.", this.Edit("A4", "HW", out List<ExcelPlanningCell> goods));
            Assert.Empty(goods);

            // Cell Explorer is offered on a month's amount, not on a dimension cell.
            Excel.Worksheet records = (Excel.Worksheet)this.session.Application.ActiveSheet;
            Assert.Equal(new[] { false, true }, new[] { "A4", "C4" }.Select(c => this.session.AddIn.getUIContextLogicForTarget(records.get_Range(c)).CanExploreCell));

            this.session.Run("select C4");
            this.session.AddIn.OnAddRowButtonClick();
            Assert.Equal(new[] { "NA", "HW", "Total" }, new[] { "A6", "B6", "A7" }.Select(this.session.Cell));
            this.Edit("A6", "EU", out goods);
            var sent = sheet.BatchChange(() => sheet.SheetChangeController.HandleCellChange(Assert.Single(goods), true));
            Assert.Contains(sent.Results, c => c.Coordinate.Column == "dim10" && c.Value.StringValue == "14");
            this.session.AddIn.DoSubmit();

            this.session.OpenPlanningSheet("Expense Records", 104, "Plant North", 4);
            Assert.Equal(new[] { "EU", "HW", "Total" }, new[] { "A6", "B6", "A7" }.Select(this.session.Cell));

            // The tests share the service: the added row is deleted again.
            this.session.Run("select C6");
            this.session.AddIn.OnDeleteRowButtonClick();
            this.session.AddIn.DoSubmit();
            this.session.OpenPlanningSheet("Expense Records", 104, "Plant North", 4);
            Assert.Equal("Total", this.session.Cell("A6"));
        }
    }
}
