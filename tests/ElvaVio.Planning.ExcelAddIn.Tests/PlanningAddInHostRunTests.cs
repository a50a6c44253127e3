using System;
using System.Linq;
using Xunit;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// Runs of the Excel host with the Planning add-in over the planning service stand-in: what the
    /// user reads when the service refuses a split, switching the view by level, a saved workbook opened again, the legacy
    /// calendar upgrade after log-in and where Cell Explorer is offered and what it asks of the service.
    /// </summary>
    public sealed class PlanningAddInHostRunTests : IDisposable
    {
        private readonly PlanningServiceProcess service = new PlanningServiceProcess();
        private readonly HostProcess host = new HostProcess();

        public void Dispose()
        {
            this.host.Dispose();
            this.service.Dispose();
        }

        /// <summary>
        /// Opens the example workbook, logs in as the README's planner, refreshes the Expense Plan
        /// sheet and then runs the commands.
        /// </summary>
        private string RunOnTheRefreshedExpensePlan(params string[] commands)
        {
            string[] loggedIn =
            {
                "autoclick OK",
                "open planning/expense-plan.xml",
                "activate \"Expense Plan\"",
                "press LogInButton",
                "click Accept",
                "fill \"User name\" planner@example.test",
                "fill Password plan-2025",
                "click OK",
                "press RefreshSheetButton",
            };
            return this.host.Run(this.service, loggedIn.Concat(commands).ToArray());
        }

        [Fact]
        public void A_refused_split_shows_the_services_message()
        {
            string output = this.RunOnTheRefreshedExpensePlan(
                "rightclick A4",
                "press AddSplitContextButton",
                "fill 3 North",
                "click OK");

            // Total Company has levels below it: the service refuses the split.
            Assert.Contains("  The sheet cannot be edited for this version and level.", output);
        }

        [Fact]
        public void Viewing_by_level_and_back_shows_the_account_and_then_all_accounts_and_the_item_names_the_next_view()
        {
            string output = this.RunOnTheRefreshedExpensePlan(
                "rightclick A4",
                "press ViewByModeContextButton",
                "print",
                "rightclick A3",
                "press ViewByModeContextButton",
                "print",
                "rightclick A3");

            int back = output.LastIndexOf("sheet Expense Plan:", StringComparison.Ordinal);
            string byLevel = output.Substring(0, back);
            Assert.DoesNotContain("Travel", byLevel.Substring(byLevel.LastIndexOf("sheet Expense Plan:", StringComparison.Ordinal)));
            Assert.Contains("| Operating Expenses |", output.Substring(back));
            Assert.Contains("|      Travel        |", output.Substring(back));
            string[] menus = output.Split(new[] { "> rightclick" }, StringSplitOptions.None);
            Assert.Contains("button ViewByModeContextButton \"View by Level\"", menus[1]);
            Assert.Contains("button ViewByModeContextButton \"View by Account\"", menus[2]);
            Assert.Contains("button ViewByModeContextButton \"View by Level\"", menus[3]);
        }

        [Fact]
        public void A_workbook_saved_after_a_refresh_opens_again_and_its_sheet_refreshes()
        {
            string saved = System.IO.Path.Combine(this.host.HomeDirectory, "saved-plan.xml");
            this.RunOnTheRefreshedExpensePlan("save " + saved);

            // Opened again, the sheet is a planning sheet: Salaries' January typed over is
            // written again by the refresh.
            string output = this.host.Run(this.service, "autoclick OK", "open " + saved, "activate \"Expense Plan\"", "press LogInButton", "fill \"User name\" planner@example.test", "fill Password plan-2025", "click OK", "type B4 5", "press RefreshSheetButton", "print");

            Assert.DoesNotContain("There is an error in XML document", output);
            Assert.DoesNotContain("Object reference not set", output);
            Assert.Contains("4 |      Salaries      | 103000", output);
        }

        [Fact]
        public void A_sheet_kept_with_the_legacy_calendar_is_loaded_again_after_log_in()
        {
            // The sheet's change list was kept in the second format (CHANGELIST_KEY_V2), which
            // marks a sheet made with the legacy calendar.
            string workbook = this.host.WriteFile(
                "legacy-plan.xml",
                "<workbook activeSheet=\"Expense Plan\"><worksheet name=\"Expense Plan\">" +
                "<property name=\"AdaptiveSheet\" value=\"5a1c3e0b-2d4f-4b6a-8c9e-0f1a2b3c4d5e\" /><property name=\"AdaptivePlanningSheet\" value=\"1\" />" +
                "<property name=\"INSTANCECODE\" value=\"DEMO\" /><property name=\"VERSION\" value=\"Budget 2026\" />" +
                "<property name=\"LEVEL\" value=\"Total Company\" /><property name=\"LEVEL_ID_KEY\" value=\"1\" />" +
                "<property name=\"SHEETS\" value=\"Expense Plan\" /><property name=\"SHEETID\" value=\"101\" /><property name=\"ASSUMPTION\" value=\"-1\" />" +
                "<property name=\"CHANGELIST_KEY_V2\" value=\"{&quot;_changeCount&quot;:0}\" /></worksheet></workbook>");

            string output = this.host.Run(
                this.service,
                "autoclick OK",
                "open " + workbook,
                "press LogInButton",
                "click Accept",
                "fill \"User name\" planner@example.test",
                "fill Password plan-2025",
                "click OK",
                "print");

            Assert.Contains("7 |      Total         | 103000", output);
        }

        [Fact]
        public void Cell_explorer_is_offered_on_a_data_cell_and_not_on_the_account_name()
        {
            string output = this.RunOnTheRefreshedExpensePlan(
                "rightclick C4",
                "rightclick A4");

            string[] menus = output.Split(new[] { "> rightclick" }, StringSplitOptions.None);
            Assert.Contains("button CellExplorerContextButton \"Cell Explorer\"" + Environment.NewLine, menus[1]);
            Assert.Contains("button CellExplorerContextButton \"Cell Explorer\" hidden", menus[2]);
        }

        [Fact]
        public void Cell_explorer_on_a_data_cell_asks_the_service_for_its_page()
        {
            string output = this.RunOnTheRefreshedExpensePlan(
                "rightclick C4",
                "press CellExplorerContextButton");

            // The add-in starts the browser only at the address the service gave back for the
            // cell (account, level, version and month); starting it fails here: there is none.
            string pressed = output.Substring(output.LastIndexOf("> press CellExplorerContextButton", StringComparison.Ordinal));
            Assert.Contains("error: Win32Exception", pressed);
        }
    }
}
