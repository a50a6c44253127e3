using System;
using Xunit;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// The cell menu's View by item in the Excel host: its label names the view it switches to.
    /// </summary>
    public sealed class PlanningViewByLabelTests : IDisposable
    {
        private readonly PlanningServiceProcess service = new PlanningServiceProcess();
        private readonly HostProcess host = new HostProcess();

        public void Dispose()
        {
            this.host.Dispose();
            this.service.Dispose();
        }

        [Fact]
        public void After_view_by_level_the_item_names_the_view_by_account_and_then_the_view_by_level()
        {
            string output = this.host.Run(
                this.service,
                "autoclick OK",
                "open planning/expense-plan.xml",
                "activate \"Expense Plan\"",
                "press LogInButton",
                "click Accept",
                "fill \"User name\" planner@example.test",
                "fill Password plan-2025",
                "click OK",
                "press RefreshSheetButton",
                "rightclick A4",
                "press ViewByModeContextButton",
                "rightclick A3",
                "press ViewByModeContextButton",
                "rightclick A3");

            string[] menus = output.Split(new[] { "> rightclick" }, StringSplitOptions.None);
            Assert.Contains("button ViewByModeContextButton \"View by Level\"", menus[1]);
            Assert.Contains("button ViewByModeContextButton \"View by Account\"", menus[2]);
            Assert.Contains("button ViewByModeContextButton \"View by Level\"", menus[3]);
        }
    }
}
