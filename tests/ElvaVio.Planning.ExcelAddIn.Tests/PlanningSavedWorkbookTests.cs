using Xunit;

namespace ElvaVio.Planning.ExcelAddIn.Tests
{
    /// <summary>
    /// A planning workbook saved after a refresh, opened again in the Excel host.
    /// </summary>
    public sealed class PlanningSavedWorkbookTests : System.IDisposable
    {
        private readonly PlanningServiceProcess service = new PlanningServiceProcess();
        private readonly HostProcess host = new HostProcess();

        public void Dispose()
        {
            this.host.Dispose();
            this.service.Dispose();
        }

        [Fact]
        public void A_workbook_saved_after_a_refresh_opens_again_and_its_sheet_refreshes()
        {
            string saved = System.IO.Path.Combine(this.host.HomeDirectory, "saved-plan.xml");
            string[] logIn = { "press LogInButton", "fill \"User name\" planner@example.test", "fill Password plan-2025", "click OK" };
            this.host.Run(this.service, "autoclick OK", "open planning/expense-plan.xml", "activate \"Expense Plan\"", "press LogInButton", "click Accept", logIn[1], logIn[2], logIn[3], "press RefreshSheetButton", "save " + saved);

            // Opened again, the sheet is a planning sheet: Salaries' January typed over is
            // written again by the refresh.
            string output = this.host.Run(this.service, "autoclick OK", "open " + saved, "activate \"Expense Plan\"", logIn[0], logIn[1], logIn[2], logIn[3], "type B4 5", "press RefreshSheetButton", "print");

            Assert.DoesNotContain("There is an error in XML document", output);
            Assert.DoesNotContain("Object reference not set", output);
            Assert.Contains("4 |      Salaries      | 103000", output);
        }
    }
}
