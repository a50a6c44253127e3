using System;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using Xunit;

namespace ElvaVio.OfficeConnect.Common.Tests
{
    public class CellAddressTests
    {
        /// <summary>
        /// Whole rows come first, then whole columns, then cells row by row.
        /// </summary>
        [Fact]
        public void CompareTo_OrdersRowsThenColumnsThenCellsRowByRow()
        {
            var addresses = new[] { new CellAddress(2, 1), new CellAddress(0, 2), new CellAddress(1, 2), new CellAddress(3, 0), new CellAddress(1, 1), new CellAddress(0, 1) };

            var sorted = addresses.OrderBy(a => a).Select(a => a.ToString());

            Assert.Equal(new[] { "3:0", "0:1", "0:2", "1:1", "1:2", "2:1" }, sorted);
            Assert.True(new CellAddress(9, 1) > new CellAddress(1, 2));
            Assert.True(new CellAddress(9, 1).CompareToColumnFirst(new CellAddress(1, 2)) < 0);
        }

        [Theory]
        [InlineData(5, 3, -2, 1, "3:4")]
        [InlineData(5, 0, 2, 0, "7:0")]
        [InlineData(5, 3, -6, 0, null)]
        [InlineData(5, 3, 0, -4, null)]
        [InlineData(5, 3, int.MaxValue, 0, null)]
        public void Offset_MovesTheAddressAndRejectsAPlaceOutsideTheSheet(int row, int column, int rowOffset, int columnOffset, string expected)
        {
            var address = new CellAddress(row, column);

            if (expected == null)
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => address.Offset(rowOffset, columnOffset));
            }
            else
            {
                Assert.Equal(expected, address.Offset(rowOffset, columnOffset).ToString());
            }
        }

        [Fact]
        public void ToXml_IsReadBackByFromXml()
        {
            var address = new CellAddress(12, 7);

            Assert.Equal(address, CellAddress.FromXml(address.ToXml()));
        }

        /// <summary>
        /// Rows and columns inserted before the report's parts move them: an offset applies to the
        /// places after its target, and to the target itself when it is flagged.
        /// </summary>
        [Theory]
        [InlineData(5, 4, "7:4")]    // +3 after row 2, -1 at/after row 5
        [InlineData(4, 4, "7:4")]    // +3 after row 2 only
        [InlineData(2, 4, "2:4")]    // the unflagged target stays
        [InlineData(5, 6, "7:8")]    // and +2 after column 5
        [InlineData(0, 6, "0:8")]    // a whole column moves sideways only
        public void CombinedOffsets_ApplyEveryShiftBeforeThePlace(int row, int column, string expected)
        {
            var offsets = new CellAddressCombinedOffsets();
            offsets.AddRowOffset(2, 3);
            offsets.AddRowOffset(5, -1, true);
            offsets.AddColumnOffset(5, 2);

            Assert.Equal(expected, offsets.Apply(new CellAddress(row, column)).ToString());
        }
    }
}
