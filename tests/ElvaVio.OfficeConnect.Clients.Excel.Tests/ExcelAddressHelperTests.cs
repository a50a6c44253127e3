using System;
using ElvaVio.OfficeConnect.Common;
using Xunit;

namespace ElvaVio.OfficeConnect.Clients.Excel.Tests
{
    /// <summary>
    /// The Excel address texts the Reporting add-in selects, deletes, sorts and writes into its
    /// cell reference formulas with (row 0 stands for a whole column, column 0 for a whole row).
    /// </summary>
    public class ExcelAddressHelperTests
    {
        [Theory]
        [InlineData(2, 3, 2, 3, "C2")]
        [InlineData(2, 3, 10, 28, "C2:AB10")]
        [InlineData(4, 0, 9, 0, "4:9")]
        [InlineData(0, 2, 0, 27, "B:AA")]
        public void ARangeOfCellsRowsOrColumnsGetsItsExcelAddress(int startRow, int startColumn, int endRow, int endColumn, string expected)
        {
            Assert.Equal(expected, ExcelAddressHelper.GetAddress(new CellAddress(startRow, startColumn), new CellAddress(endRow, endColumn)));
        }

        [Fact]
        public void ARangeFromACellToAWholeRowIsRefused()
        {
            Assert.Throws<ArgumentException>(() => ExcelAddressHelper.GetAddress(new CellAddress(2, 3), new CellAddress(5, 0)));
        }

        [Theory]
        [InlineData(5, 3, "$C$5", "$C$5")]
        [InlineData(5, 0, "$5:$5", "$*$5")]
        [InlineData(0, 703, "$AAA:$AAA", "$AAA$*")]
        public void OneAddressGetsItsAbsoluteAndWildcardForms(int row, int column, string absolute, string wildcard)
        {
            var address = new CellAddress(row, column);

            Assert.Equal(absolute, ExcelAddressHelper.GetAddress(address));
            Assert.Equal(wildcard, ExcelAddressHelper.GetWildcardCellAddress(address));
        }
    }
}
