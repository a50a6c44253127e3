using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using Xunit;

namespace CrossfireDesigner.Tests
{
    /// <summary>
    /// The report commands of the Workbook, Show, Filters and Help groups on the example report
    /// (examples/ExcelHost/reporting/report.xml), logged in to the mock adapter, in the Excel host.
    /// </summary>
    public sealed class ReportCommandsHostTests
    {
        private static readonly string[] OpenAndLogIn = { "open reporting/report.xml", "autoclick OK", "press UserLoginButton", "click Accept", "fill \"User name\" analyst", "fill Password secret", "click OK" };

        /// <summary>
        /// The mock gives no currency hierarchy; Document Properties still gets to its (WPF) window,
        /// which the add-in's log, written to the output here, shows.
        /// </summary>
        [Fact]
        public void DocumentPropertiesGetsToItsWindowWithoutACurrencyHierarchy()
        {
            Environment.SetEnvironmentVariable("MONO_TRACE_LISTENER", "Console.Out");
            try
            {
                using (var host = new HostProcess())
                {
                    string output = host.Run(OpenAndLogIn.Concat(new[] { "press DocumentPropertiesButton", "quit" }).ToArray());

                    string pressed = output.Substring(output.IndexOf("> press DocumentPropertiesButton", StringComparison.Ordinal));
                    Assert.DoesNotContain("ArgumentNullException", pressed);
                    Assert.Contains("PresentationFramework", pressed);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_TRACE_LISTENER", null);
            }
        }

        /// <summary>
        /// Turning Hide Zeros And Blanks on and off sets the zero and blank rows suppression of the
        /// report's document, which the refresh reads and which is saved; the refresh the toggle
        /// starts reports its error (it stops at its WPF progress window here).
        /// </summary>
        [Fact]
        public void HideZerosAndBlanksSetsTheReportsSuppressionsAndReportsItsRefresh()
        {
            using (var host = new HostProcess())
            {
                string copy = Path.Combine(host.HomeDirectory, "copy.xml");
                string output = host.Run(OpenAndLogIn.Concat(new[] { "press SuppressionModeBriterelButton", "press SuppressionModeBriterelButton", "save \"" + copy + "\"", "quit" }).ToArray());

                Assert.Contains("An unexpected error occurred.", output.Substring(output.IndexOf("> press SuppressionModeBriterelButton", StringComparison.Ordinal)));
                Assert.Contains("suppressions=\"0\"", File.ReadAllText(copy));
            }
        }

        /// <summary>
        /// Document Information writes the report's definition and sheets into its page; the add-in
        /// logs under the event source that Export Logs reads.
        /// </summary>
        [Fact]
        public void DocumentInformationHoldsTheReportAndTheAddInLogsWhereExportLogsReads()
        {
            using (var host = new HostProcess())
            {
                host.Run(OpenAndLogIn.Concat(new[] { "press DocumentInfo", "quit" }).ToArray());

                string page = File.ReadAllText(Directory.GetFiles(host.HomeDirectory, "*.html").Single());
                Assert.Contains("<strong>Version: </strong>26.1", page);
                Assert.Contains("<td>Sheet1</td>", page);
            }

            FieldInfo logSource = typeof(ThisAddIn).Assembly.GetType("CrossfireDesigner.AddInInitialization").GetField("LogSource", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(EventLogConstants.SourceName, logSource.GetRawConstantValue());
        }

        [Fact]
        public void AReportTooOldToUpgradeIsRefusedByName()
        {
            using (var host = new HostProcess())
            {
                string old = Path.Combine(host.HomeDirectory, "old.xml");
                File.WriteAllText(old, File.ReadAllText(Path.Combine(HostProcessBase.BaseDirectory, "reporting", "report.xml")).Replace("version=\"26\"", "version=\"22\""));

                string output = host.Run(new[] { "open \"" + old + "\"" }.Concat(OpenAndLogIn.Skip(1)).Concat(new[] { "quit" }).ToArray());

                Assert.Contains("The file 'old.xml' contains a report definition that was created by an older version", output);
            }
        }

        /// <summary>
        /// OK with no element ticked opens a message box from the dialog's click, which is
        /// answered; with two Account elements ticked, OK makes a report sheet for each.
        /// </summary>
        [Fact]
        public void RepeatingReportsMakesASheetForEachTickedElement()
        {
            using (var host = new HostProcess())
            {
                string output = host.Run(OpenAndLogIn.Concat(new[] { "autoclick off", "press RepeatingReportsButton", "click OK", "click OK", "check 1 1", "check 1 2", "click OK", "sheets", "quit" }).ToArray());

                Assert.Contains("Select at least one element to repeat the report for.", output);
                Assert.Equal(2, Regex.Matches(output.Substring(output.IndexOf("> sheets", StringComparison.Ordinal)), "^  Sheet1 [A-Z]+\r?$", RegexOptions.Multiline).Count);
            }
        }
    }
}
