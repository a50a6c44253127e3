using Xunit;

namespace CrossfireDesigner.Tests
{
    /// <summary>
    /// The add-in's cell context menu on the example report (examples/ExcelHost/reporting/report.xml)
    /// in the Excel host, logged in to the mock adapter.
    /// </summary>
    public sealed class ReportContextMenuHostTests
    {
        /// <summary>
        /// Row 10 is under the report, in no location of it: Keep Only and Remove Only are off,
        /// with no error.
        /// </summary>
        [Fact]
        public void RightClickOnARowOutsideTheReportShowsItsMenuWithoutAnError()
        {
            using (var host = new HostProcess())
            {
                string output = host.Run("autoclick OK", "open reporting/report.xml", "press UserLoginButton", "click Accept", "fill \"User name\" analyst", "fill Password secret", "click OK", "rightclick A10", "quit");

                string menu = output.Substring(output.IndexOf("> rightclick A10"));
                Assert.Contains("button keepOnlyRow \"Keep Only\" disabled", menu);
                Assert.Contains("button removeOnlyColumn \"Remove Only\" disabled", menu);
                Assert.DoesNotContain("An unexpected error occurred.", menu);
            }
        }
    }
}
