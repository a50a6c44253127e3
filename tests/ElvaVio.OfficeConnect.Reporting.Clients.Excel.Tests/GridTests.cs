using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Tests
{
    /// <summary>
    /// The values of a report are written into the grid of its sheet, and read from it.
    /// </summary>
    public class GridTests
    {
        /// <summary>
        /// Values written into a block of the grid never replace its formulas, and replace its
        /// values only with overwrite; what was written is read back at its cells. A single cell is
        /// written the same way.
        /// </summary>
        [Theory]
        [InlineData(false, "kept")]
        [InlineData(true, "new")]
        public async Task ValuesWrittenKeepTheFormulasAndOnlyWithOverwriteTheValues(bool overwrite, string expected)
        {
            var bench = new Bench();
            var worksheet = bench.Worksheet("Sheet1");
            worksheet.Range["C3"].Value = "kept";
            worksheet.Range["D3"].Formula = "=C3";
            var sheet = await bench.Book.GetWorksheetClientAsync("Sheet1");
            var block = new RangeInfo(3, 3, 4, 5);
            var values = new CellValueItemCollection(block)
            {
                new CellValueItem(new CellAddress(3, 3), new CellValue<string>("new")),
                new CellValueItem(new CellAddress(3, 4), new CellValue<string>("new")),
                new CellValueItem(new CellAddress(4, 5), new CellValue<double>(12.5)),
            };

            await sheet.GridPresenter.UpdateAsync(values, overwrite, false);
            await sheet.GridPresenter.UpdateAsync(new CellValueItemCollection(new RangeInfo(7, 2, 7, 2)) { new CellValueItem(new CellAddress(7, 2), new CellValue<string>("one")) }, overwrite, false);

            Assert.Equal(expected, worksheet.Range["C3"].Value);
            Assert.Equal("=C3", worksheet.Range["D3"].Formula);
            Assert.Equal("one", worksheet.Range["B7"].Value);
            var read = await sheet.GetGridValueProvider(block).GetValuesAsync();
            Assert.Equal(expected, read[1, 1]);
            Assert.Equal(12.5, read[2, 3]);
        }
    }
}
