using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Tests;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using Xunit;
using XL = Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto.Tests
{
    /// <summary>
    /// Report sheets copied or moved to the end of another workbook, or copied beside a sheet: the
    /// result names the sheets where they landed, and a moved sheet leaves its report keys behind.
    /// </summary>
    public class CopyMoveSheetTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task SheetsCopiedOrMovedToTheEndOfAnotherWorkbook(bool copy)
        {
            var bench = new Bench();
            var report = await bench.AddReportSheetAsync("Report");
            var other = await bench.AddReportSheetAsync("Other");
            string source = bench.BookName;
            var target = bench.Application.Workbooks.Add();
            var targetBook = (IWorkbookClientAsync)bench.ApplicationClient.GetContainerClient(target.Name);
            var targetSheet = await targetBook.GetWorksheetClientAsync("Sheet1");
            // The target's own sheet gets a key so the test can show that sending sheets to the
            // workbook leaves that key as it was.
            var targetKey = System.Guid.NewGuid();
            await targetSheet.SetSheetIdAsync(targetKey);

            var result = copy
                ? bench.ApplicationClient.CopySheets(source, new[] { report, other }, target.Name)
                : bench.ApplicationClient.MoveSheets(source, new[] { report, other }, target.Name);

            Assert.Equal(target.Name, result.TargetBookName);
            var names = target.Worksheets.Cast<XL.Worksheet>().Select(w => w.Name).ToList();
            // The new workbook started with Sheet1, so its three sheets are Sheet1 and then the
            // two that arrived, at indexes 2 and 3.
            Assert.Equal(3, names.Count);
            Assert.Equal(new[] { names[1], names[2] }, result.SheetResults.Select(e => e.NewSheet.SheetName));
            Assert.Equal(new[] { 2, 3 }, result.SheetResults.Select(e => e.NewSheet.SheetIndex));
            Assert.Equal(targetKey, await targetSheet.GetSheetIdAsync());
            // A copy carries the source sheets' report keys; a moved sheet arrives with
            // Guid.Empty, its keys left behind.
            Assert.Equal(copy ? new[] { report.SheetKey, other.SheetKey } : new[] { System.Guid.Empty, System.Guid.Empty },
                await Task.WhenAll(names.Skip(1).Select(async n => await (await targetBook.GetWorksheetClientAsync(n)).GetSheetIdAsync())));
        }

        [Theory]
        [InlineData(true, new[] { "Report", "Sheet1", "Report (2)" })]
        [InlineData(false, new[] { "Report", "Report (2)", "Sheet1" })]
        public async Task SheetCopiedAfterOrBeforeATargetSheet(bool copyAfter, string[] expected)
        {
            var bench = new Bench();
            var report = await bench.AddReportSheetAsync("Report");

            // Copies "Report" into its own workbook, after "Sheet1" when copyAfter is true and
            // before it otherwise.
            var result = bench.ApplicationClient.CopySheets(bench.BookName, new[] { report }, bench.BookName, "Sheet1", copyAfter);

            Assert.Equal(expected, bench.Application.ActiveWorkbook.Worksheets.Cast<XL.Worksheet>().Select(w => w.Name));
            // The copy takes the name "Report (2)", since "Report" is already taken in this
            // workbook.
            Assert.Equal("Report (2)", result.SheetResults.Single().NewSheet.SheetName);
        }
    }
}
