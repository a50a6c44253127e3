using System.Text.RegularExpressions;
using Xunit;

namespace CrossfireDesigner.Tests
{
    /// <summary>
    /// Repeating Reports on the example report (examples/ExcelHost/reporting/report.xml) in the
    /// Excel host, logged in to the mock adapter: the report sheets it makes hold the report on the
    /// rows Sheet1 holds it on.
    /// </summary>
    public sealed class RepeatingReportsRowsHostTests
    {
        private const string ReportRows = "  | A   | B   | C\n3 | n/a | n/a | n/a\n4 | n/a | n/a | n/a\n";

        /// <summary>
        /// With two Account elements ticked, Clear Data on a copy writes n/a on the same rows as on
        /// Sheet1.
        /// </summary>
        [Fact]
        public void ClearDataOnARepeatedReportMarksTheRowsOfSheet1()
        {
            using (var host = new HostProcess())
            {
                string output = host.Run("open reporting/report.xml", "autoclick OK", "press UserLoginButton", "click Accept", "fill \"User name\" analyst", "fill Password secret", "click OK",
                    "autoclick off", "press RepeatingReportsButton", "check 1 1", "check 1 2", "click OK", "autoclick OK",
                    "press ResetDataWithDefault", "print", "activate Sheet1", "press ResetDataWithDefault", "print", "quit").Replace("\r", string.Empty);

                Assert.Matches("sheet Sheet1 [A-Z]+:\n" + Regex.Escape(ReportRows), output);
                Assert.Contains("sheet Sheet1:\n" + ReportRows, output);
            }
        }
    }
}
