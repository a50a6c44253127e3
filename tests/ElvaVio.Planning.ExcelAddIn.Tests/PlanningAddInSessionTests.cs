using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Planning.Sheets;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// Editing, submitting and the task pane's choices on the refreshed example sheet, through
    /// <see cref="ThisAddIn"/> as the host starts it. Under Mono the add-in's cell edit handler
    /// (<c>WorksheetChangeController.WorksheetChange</c>) cannot be compiled, as it names a field of
    /// the WPF pane: the tests take the steps it takes (sort the edited cells, record the good ones
    /// in one batch).
    /// </summary>
    public sealed partial class PlanningAddInSessionTests : IClassFixture<PlanningAddInSession>
    {
        private readonly PlanningAddInSession session;

        public PlanningAddInSessionTests(PlanningAddInSession session)
        {
            this.session = session;
        }

        [Fact]
        public void An_edited_data_cell_is_recorded_and_submitted_and_a_text_entry_is_refused()
        {
            // Sales has no levels below it, so its Revenue Plan can be edited.
            this.session.OpenPlanningSheet("Revenue Plan", 100, "Sales", 2);
            string refused = this.Edit("B5", "abc", out List<ExcelPlanningCell> goods);
            Assert.Empty(goods);
            Assert.Contains("dialog \"OfficeConnect\":", refused);

            this.Edit("B4", "1000", out goods);
            AdaptiveSheet sheet = this.session.Sheet;
            sheet.BatchChange(() => sheet.SheetChangeController.HandleCellChange(Assert.Single(goods), true));
            Assert.Equal(1, sheet.ChangeList.ChangeCount);

            this.session.AddIn.DoSubmit();

            Assert.Equal(0, this.session.Sheet.ChangeList.ChangeCount);
            Assert.Equal(new[] { "1000", "46000", "267000" }, new[] { this.session.Cell("B4"), this.session.Cell("B6"), this.session.Cell("N4") });
        }

        [Fact]
        public void A_refresh_that_keeps_changes_merges_them_without_a_conflict_where_the_service_kept_its_value()
        {
            this.session.OpenPlanningSheet("Revenue Plan", 100, "Sales", 2);
            this.Edit("D5", "700", out List<ExcelPlanningCell> goods);
            AdaptiveSheet sheet = this.session.Sheet;
            sheet.BatchChange(() => sheet.SheetChangeController.HandleCellChange(Assert.Single(goods), true));

            string shown = this.session.Shown(() => this.session.AddIn.doRefreshSheet());

            // The service keeps the edit only once Submit uploads it, so the kept change is still
            // made over the service's value (none): the merge records it again without a conflict.
            Assert.DoesNotContain("dialog \"Change Conflicts\":", shown);
            Assert.Equal("700", this.session.Cell("D5"));
            Change change = Assert.Single(sheet.ChangeList.Rows.SelectMany(r => r.Value.Changes));
            Assert.True(string.IsNullOrEmpty(change.OriginalValue), change.OriginalValue);
        }

        [Fact]
        public void Choosing_a_level_and_then_a_sheet_of_that_level_loads_it_on_a_plain_sheet()
        {
            string workbook = System.IO.Path.Combine(this.session.Folder, "blank.xml");
            System.IO.File.WriteAllText(workbook, "<workbook activeSheet=\"Sheet1\"><worksheet name=\"Sheet1\" /></workbook>");
            this.session.Run("open " + workbook);
            Assert.Null(this.session.Sheet);

            // As the pane's level tree and sheet list do; under Mono the load ends at the pane.
            this.session.AddIn.SetLevelAndRefresh(this.session.AddIn.levels["2"]);
            Exception paneUpdate = Record.Exception(() => Assert.True(this.session.AddIn.ChangeSheetSelection("Revenue Plan", true)));

            Assert.True(paneUpdate == null || paneUpdate is TypeLoadException, paneUpdate?.ToString());
            Assert.Equal(new[] { "Revenue", "Product Revenue", "Service Revenue" }, new[] { "A3", "A4", "A5" }.Select(c => this.session.Cell(c).Trim()));
        }

        [Fact]
        public void The_keep_alive_tick_reaches_the_service_at_the_address_the_log_in_used()
        {
            this.session.ExpensePlan.Activate();
            object keepAlive = typeof(ThisAddIn).Assembly.GetType("ElvaVio.Planning.ExcelAddIn.SheetKeepAliveManager").GetProperty("Instance").GetValue(null);

            // The timer's callback, as it runs on each tick after the sheet is loaded.
            PlanningAddInSession.Call(keepAlive, "KeepAlive", new object[] { null });

            Assert.StartsWith(this.session.Service.ApiUrl, this.session.AddIn.serverURL);
        }

        /// <summary>
        /// Types a value into a cell and sorts the edit as the edit handler does, with its
        /// warnings; returns what the host showed.
        /// </summary>
        private string Edit(string cell, string value, out List<ExcelPlanningCell> goods)
        {
            var sorted = new List<ExcelPlanningCell>();
            Excel.Range target = ((Excel.Worksheet)this.session.Application.ActiveSheet).get_Range(cell);
            string shown = this.session.Run("type " + cell + " " + value) + this.session.Shown(
                () => PlanningAddInSession.Call(this.session.Sheet.SheetChangeController, "findBadChanges", target, sorted, true));
            goods = sorted;
            return shown;
        }
    }
}
