/*
 * Checks that RangeHelper.GetCellValues gives the values of the requested cells only, while a
 * filled cell just right of the range is left out.
 */
using System.Linq;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Tests;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto.Tests
{
    /// <summary>
    /// Cell values read from a sheet.
    /// </summary>
    public class RangeHelperTests
    {
        [Theory]
        [InlineData(2, new[] { "B2" })]
        [InlineData(3, new[] { "B2", "C2" })]
        public void ValuesReadAreThoseOfTheRequestedCells(int endColumn, string[] expected)
        {
            var sheet = new Bench().Worksheet("Sheet1");
            sheet.Range["B2"].Value2 = "B2";
            sheet.Range["C2"].Value2 = "C2";
            sheet.Range["D2"].Value2 = "D2";

            // RangeInfo(2, 2, 2, endColumn) is row 2 from column B to column endColumn: with 3 it
            // covers B2 and C2, so D2 stays outside.
            var values = new RangeHelper(sheet).GetCellValues(new RangeInfo(2, 2, 2, endColumn));

            Assert.Equal(expected, values.Select(v => v.CellValue.GetValue<string>()));
            Assert.Equal(endColumn, values.RangeInfo.EndColumn);
        }
    }
}
