/*
 * Drives the Excel host through typed command scripts against the example report workbook and
 * checks the text it prints. Each test starts its own HostProcess, joins command arrays with
 * Commands, and passes them to a single Run call, so opening, logging in and the action under test
 * all happen in one process in the listed order. The shared LogIn sequence can be placed before or
 * after the open command, which checks both orders of loading a report. Expected lines that end in
 * a newline are compared after carriage returns are removed, so they match whatever line ending
 * the host writes.
 */
using System.IO;
using Xunit;

namespace CrossfireDesigner.Tests
{
    /// <summary>
    /// Opens the example report workbook (examples/ExcelHost/reporting/report.xml, made by the
    /// add-in's own apply actions over the mock adapter's elements) in the Excel host and logs in
    /// to the mock adapter through the connection that names it, as a user would.
    /// </summary>
    public sealed class ReportWorkbookHostTests
    {
        /// <summary>
        /// "autoclick OK" comes first so that later message boxes are answered by themselves; the
        /// remaining steps answer the licence agreement and then the log-in form, in the order they
        /// appear.
        /// </summary>
        private static readonly string[] LogIn = { "autoclick OK", "press UserLoginButton", "click Accept", "fill \"User name\" analyst", "fill Password secret", "click OK" };

        [Fact]
        public void OpeningAReportAndLoggingInEnablesTheReportCommands()
        {
            using (var host = new HostProcess())
            {
                string output = host.Run(Commands(new[] { "open reporting/report.xml" }, LogIn, new[] { "ribbon", "quit" }));

                // The trailing newline pins the button as enabled: a disabled button has "
                // disabled" after its label on the same line, as the ribbon dumps in the other
                // host tests show.
                Assert.Contains("button RefreshDataBriterelSplitButton \"Refresh\"\n", output.Replace("\r", string.Empty));
                Assert.Contains("button ResetDataWithDefault \"Clear Data\"\n", output.Replace("\r", string.Empty));
                Assert.Contains("button RepeatingReportsButton \"Repeating Reports\"\n", output.Replace("\r", string.Empty));
            }
        }

        [Fact]
        public void AReportOpenedAfterLogInIsLoadedToo()
        {
            using (var host = new HostProcess())
            {
                // The log-in runs before the workbook is opened, so the report has to be loaded
                // when it is opened rather than when the log-in completes.
                string output = host.Run(Commands(LogIn, new[] { "open reporting/report.xml", "ribbon", "quit" }));

                Assert.Contains("button RefreshDataBriterelSplitButton \"Refresh\"\n", output.Replace("\r", string.Empty));
            }
        }

        [Fact]
        public void ClearDataWritesTheReplacementTextIntoTheReportsCells()
        {
            using (var host = new HostProcess())
            {
                string output = host.Run(Commands(new[] { "open reporting/report.xml" }, LogIn, new[] { "press ResetDataWithDefault", "print", "quit" }));

                // Rows 3 and 4 of the printed sheet, each shown as its row number and three cells,
                // must hold only the replacement text after Clear Data.
                Assert.Contains("3 | n/a | n/a | n/a\n4 | n/a | n/a | n/a\n", output.Replace("\r", string.Empty));
            }
        }

        /// <summary>
        /// The user's first stored connection is the Planning add-in's, which names no data
        /// adapter: the add-in completes it for its own adapter and the report loads on it.
        /// </summary>
        [Fact]
        public void AReportLoadsOnAStoredConnectionThatNamesNoAdapter()
        {
            using (var host = new HostProcess())
            {
                // The connections file goes under this host's own home directory, so only this
                // process sees the stored connection; CreateDirectory returns the folder even if
                // it already exists.
                string folder = Directory.CreateDirectory(Path.Combine(host.HomeDirectory, ".config", "ElvaVio")).FullName;
                File.Copy(Path.Combine(HostProcess.BaseDirectory, "planning", "connections.config"), Path.Combine(folder, "connections.config"));
                string output = host.Run(Commands(new[] { "open reporting/report.xml" }, LogIn, new[] { "press ResetDataWithDefault", "print", "quit" }));

                Assert.Contains("3 | n/a | n/a | n/a\n4 | n/a | n/a | n/a\n", output.Replace("\r", string.Empty));
            }
        }

        /// <summary>
        /// Each row names a toggle button and its label; the "[x]" after the label is how the
        /// ribbon dump marks a pressed toggle.
        /// </summary>
        [Theory]
        [InlineData("SuppressionModeBriterelButton", "Hide Zeros And Blanks")]
        [InlineData("CrossTracksBriterelButton", "Adaptive Cells")]
        public void AReportsDisplayToggleTurnsOver(string control, string label)
        {
            using (var host = new HostProcess())
            {
                string output = host.Run(Commands(new[] { "open reporting/report.xml" }, LogIn, new[] { "press " + control, "ribbon", "quit" }));

                Assert.Contains("toggleButton " + control + " \"" + label + "\" [x]", output);
            }
        }

        [Fact]
        public void AReportSavedByTheHostOpensAsAReportAgain()
        {
            using (var host = new HostProcess())
            {
                string copy = Path.Combine(host.HomeDirectory, "copy.xml");
                // The first run only opens and saves, with no log-in; the second Run call in the
                // same host then opens the saved copy.
                host.Run("open reporting/report.xml", "save \"" + copy + "\"", "quit");

                string output = host.Run(Commands(new[] { "open \"" + copy + "\"", "sheets" }, LogIn, new[] { "ribbon", "quit" }));

                // The listing must still show the add-in's hidden sheet in the saved copy, and the
                // enabled Refresh button shows the copy is loaded as a report.
                Assert.Contains("  CrossfireHiddenWorksheet (hidden)", output);
                Assert.Contains("button RefreshDataBriterelSplitButton \"Refresh\"\n", output.Replace("\r", string.Empty));
            }
        }

        [Fact]
        public void RepeatingReportsOffersTheElementTypeOfTheReportsRows()
        {
            using (var host = new HostProcess())
            {
                // "autoclick off" stops automatic answers, so the Repeating Reports dialog stays
                // open until the script closes it with Cancel.
                string output = host.Run(Commands(new[] { "open reporting/report.xml" }, LogIn, new[] { "autoclick off", "press RepeatingReportsButton", "click Cancel", "quit" }));

                Assert.Contains("dialog \"Repeating Reports\"", output);
                Assert.Contains("ComboBox \"Account\"", output);
                Assert.Contains("ComboBox \"Sheet1 [Account]\"", output);
            }
        }

        [Fact]
        public void ExpandOnACellWithoutElementsSaysThereIsNothingToExpand()
        {
            using (var host = new HostProcess())
            {
                // D6 is selected first so that Expand acts on a cell that holds no elements.
                string output = host.Run(Commands(new[] { "open reporting/report.xml" }, LogIn, new[] { "select D6", "press ExpandButton", "quit" }));

                Assert.Contains("There are no elements to expand.", output);
            }
        }

        /// <summary>
        /// Flattens any number of command arrays into one array, keeping argument order, so shared
        /// sequences such as LogIn can be spliced between test-specific steps.
        /// </summary>
        private static string[] Commands(params string[][] parts)
        {
            var commands = new System.Collections.Generic.List<string>();
            foreach (string[] part in parts)
            {
                commands.AddRange(part);
            }

            return commands.ToArray();
        }
    }
}
