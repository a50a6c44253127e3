using System;
using Xunit;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// Runs of the Excel host with the Planning add-in over the planning service stand-in: what the
    /// user reads when the service refuses a call, and switching the view by level.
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

        [Fact]
        public void A_wrong_password_and_a_refused_split_show_the_services_message()
        {
            string output = this.host.Run(
                this.service,
                "autoclick OK",
                "open planning/expense-plan.xml",
                "activate \"Expense Plan\"",
                "press LogInButton",
                "click Accept",
                "fill \"User name\" planner@example.test",
                "fill Password wrong",
                "click OK",
                "press LogInButton",
                "fill \"User name\" planner@example.test",
                "fill Password plan-2025",
                "click OK",
                "press RefreshSheetButton",
                "rightclick A4",
                "press AddSplitContextButton",
                "fill 3 North",
                "click OK");

            Assert.Contains("  The session ticket or log-in is not valid." + Environment.NewLine, output);
            Assert.DoesNotContain("CredentialValidationException", output);

            // Total Company has levels below it: the service refuses the split.
            Assert.Contains("  The sheet cannot be edited for this version and level.", output);
        }

        [Fact]
        public void Viewing_by_level_and_back_shows_the_account_and_then_all_accounts()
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
                "print",
                "rightclick A3",
                "press ViewByModeContextButton",
                "print");

            int back = output.LastIndexOf("sheet Expense Plan:", StringComparison.Ordinal);
            string byLevel = output.Substring(0, back);
            Assert.DoesNotContain("Travel", byLevel.Substring(byLevel.LastIndexOf("sheet Expense Plan:", StringComparison.Ordinal)));
            Assert.Contains("| Operating Expenses |", output.Substring(back));
            Assert.Contains("|      Travel        |", output.Substring(back));
        }
    }
}
