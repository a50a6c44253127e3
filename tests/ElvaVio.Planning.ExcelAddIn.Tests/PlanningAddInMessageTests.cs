using System;
using Xunit;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// What the Planning add-in in the Excel host tells the user when the planning service refuses
    /// a call: the service's own message.
    /// </summary>
    public sealed class PlanningAddInMessageTests : IDisposable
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
    }
}
