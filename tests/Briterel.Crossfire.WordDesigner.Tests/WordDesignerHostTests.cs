using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Briterel.Crossfire.WordDesigner.Tests
{
    /// <summary>
    /// The Word designer add-in in the Word host: its ribbon, "Link to Workbook" on the example
    /// workbook, and the licence check of the linking. Under Mono the add-in's WPF links pane ends
    /// in the add-in's own error message, which the user dismisses with its OK button ("autoclick
    /// OK"). The open dialog is Mono's, whose eighth control is the file name box.
    /// </summary>
    public sealed class WordDesignerHostTests : IDisposable
    {
        private readonly HostProcess host = new HostProcess();

        public void Dispose()
        {
            this.host.Dispose();
        }

        [Fact]
        public void Linking_the_selection_to_a_workbook_asks_for_the_workbook_and_inserts_nothing_unlicensed()
        {
            string output = this.host.Run(
                "autoclick OK",
                "ribbon",
                "type Total sales for 2025:",
                "select Total sales for 2025",
                "press LinkToWorkbookButton",
                "fill 8 " + Path.Combine(HostProcess.BaseDirectory, "designer", "figures.xlsx"),
                "click Open",
                "print");

            Assert.Contains("button LinkToWorkbookButton \"Link to Workbook\"", output);
            Assert.Contains("dialog \"Select Excel with Data\":", output);
            Assert.DoesNotContain("Only Excel workbooks", output);
            string[] document = Printed(output);
            Assert.Contains("  [0-22] Total sales for 2025:", document);
            Assert.DoesNotContain(document, line => line.Contains(" table "));
            Assert.DoesNotContain(document.SkipWhile(line => line != "bookmarks:").Skip(1), line => line.StartsWith("  ", StringComparison.Ordinal));
        }

        [Fact]
        public void Linking_to_a_file_that_is_no_workbook_is_refused()
        {
            string notes = Path.Combine(this.host.HomeDirectory, "notes.txt");
            File.WriteAllText(notes, "Sales grew.");

            string output = this.host.Run("autoclick OK", "ribbon", "press LinkToWorkbookButton", "fill 8 " + notes, "click Open");

            Assert.Contains("Only Excel workbooks (.xlsx, .xlsm or .xlsxai files) can be linked.", output);
            Assert.DoesNotContain("TabbedPaneHostControl", output);
        }

        [Fact]
        public void Managing_links_stops_at_the_licence_check()
        {
            string output = this.host.Run("autoclick OK", "ribbon", "press ManageLinksButton");

            Assert.Contains("Cannot find the licence file.", output);
        }

        /// <summary>
        /// The lines of the last printed document, up to the next typed command or the end.
        /// </summary>
        private static string[] Printed(string output)
        {
            string[] lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            int start = Array.FindLastIndex(lines, l => l.StartsWith("document ", StringComparison.Ordinal));
            Assert.True(start >= 0, "No document printed in:" + Environment.NewLine + output);
            return lines.Skip(start + 1).TakeWhile(l => !l.StartsWith(">", StringComparison.Ordinal)).ToArray();
        }
    }
}
