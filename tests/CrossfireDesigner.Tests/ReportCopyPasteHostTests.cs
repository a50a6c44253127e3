/*
 * Runs the Excel host on the example report and checks what it prints after report rows are
 * copied, cut and pasted. Each test hands its own steps to Commands, which puts them between the
 * opening log-in steps and a closing Clear Data, print and quit. Clear Data writes n/a only into
 * report cells, so the printed sheet shows which rows the paste made part of the report.
 */
using Xunit;

namespace CrossfireDesigner.Tests
{
    /// <summary>
    /// Copies, cuts and pastes report rows of the example report (examples/ExcelHost/reporting/report.xml)
    /// in the Excel host, logged in to the mock adapter: with the ribbon's buttons, and with the
    /// keys pressed in Excel's window (which the host hands to the add-in's keyboard hook). Clear Data
    /// then marks the cells that are part of the report.
    /// </summary>
    public sealed class ReportCopyPasteHostTests
    {
        private static readonly string[] OpenAndLogIn = { "open reporting/report.xml", "autoclick OK", "press UserLoginButton", "click Accept", "fill \"User name\" analyst", "fill Password secret", "click OK" };

        /// <summary>
        /// Row 3 copied onto 6 keeps 3 and adds 6; row 4 cut onto 8 blanks 4 and moves the report
        /// to 8, so n/a stands on rows 3, 6 and 8.
        /// </summary>
        private const string PastedRows = "3 | n/a | n/a | n/a\n4 |     |     |\n5 |     |     |\n6 | n/a | n/a | n/a\n7 |     |     |\n8 | n/a | n/a | n/a\n";

        [Fact]
        public void ACopiedAndACutReportRowPasteOntoOtherRows()
        {
            using (var host = new HostProcess())
            {
                string output = host.Run(Commands("select 3:3", "press CopyButton", "select 6:6", "press PasteButton", "select 4:4", "press CutButton", "select 8:8", "press PasteButton"));

                Assert.Contains(PastedRows, output.Replace("\r", string.Empty));
            }
        }

        [Fact]
        public void TheCopyCutAndPasteKeysCopyAndPasteReportRows()
        {
            using (var host = new HostProcess())
            {
                string output = host.Run(Commands("select 3:3", "key Ctrl+C", "select 6:6", "key Ctrl+V", "select 4:4", "key Ctrl+X", "select 8:8", "key Ctrl+V"));

                // The host prints this note only for a key the add-in's hook handled.
                Assert.Contains("(the add-in took Ctrl+X)", output);
                Assert.Contains(PastedRows, output.Replace("\r", string.Empty));
            }
        }

        [Fact]
        public void KeysThatFindNoReportDefinitionAndOtherKeysAreLeftToExcel()
        {
            using (var host = new HostProcess())
            {
                // D10 lies outside the report, so the copy and paste keys find no report
                // definition there; Ctrl+Shift+C is no key the add-in handles.
                string output = host.Run(Commands("select D10", "key Ctrl+C", "key Ctrl+V", "select 3:3", "key Ctrl+Shift+C"));

                Assert.Contains("(Excel gets Ctrl+C)", output);
                Assert.Contains("(Excel gets Ctrl+V)", output);
                Assert.Contains("(Excel gets Ctrl+Shift+C)", output);
                Assert.DoesNotContain("(the add-in took", output);
            }
        }

        [Fact]
        public void TwoRowsPastedOntoOneCellShowTheAddInsPasteShapeMessage()
        {
            using (var host = new HostProcess())
            {
                // Two copied rows cannot fit the one-cell target, so the add-in refuses the paste.
                string output = host.Run(Commands("select 3:4", "press CopyButton", "select D10", "press PasteButton"));

                Assert.Contains("The selected paste shape doesn't match the copied range.", output);
            }
        }

        private static string[] Commands(params string[] commands)
        {
            var all = new System.Collections.Generic.List<string>(OpenAndLogIn);
            all.AddRange(commands);
            // Clear Data must run before print, or no cell shows n/a to tell report rows apart.
            all.AddRange(new[] { "press ResetDataWithDefault", "print", "quit" });
            return all.ToArray();
        }
    }
}
