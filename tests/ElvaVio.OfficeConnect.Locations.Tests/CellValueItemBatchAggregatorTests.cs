using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using Xunit;

namespace ElvaVio.OfficeConnect.Locations.Tests
{
    public class CellValueItemBatchAggregatorTests
    {
        /// <summary>
        /// The values of rows 3 to 10, columns 2 to 4, are written in batches of whole rows of at
        /// most the given number of cells; batches without values are left out.
        /// </summary>
        [Theory]
        [InlineData(7, "3-4:2,5-6:1,9-10:1")]
        [InlineData(1, "3-3:1,4-4:1,5-5:1,10-10:1")]
        [InlineData(100, "3-10:4")]
        public void GetCellValueItems_SplitsTheAreaIntoBatchesOfWholeRows(int batchCellCount, string expected)
        {
            var aggregator = new CellValueItemBatchAggregator(3, 2, 10, 4, batchCellCount);
            foreach (int row in new[] { 3, 4, 5, 10 })
            {
                aggregator.AddItem(new CellValueItem(new CellAddress(row, 3), new CellValue<int>(row)));
            }

            var batches = aggregator.GetCellValueItems().ToList();

            Assert.Equal(expected, string.Join(",", batches.Select(b => $"{b.RangeInfo.StartRow}-{b.RangeInfo.EndRow}:{b.Count}")));
            Assert.All(batches, b => Assert.Equal((2, 4), (b.RangeInfo.StartColumn, b.RangeInfo.EndColumn)));
            Assert.All(batches.SelectMany(b => b, (b, item) => (b, item)), x => Assert.True(x.b.RangeInfo.IsInRange(x.item.CellAddress)));
        }
    }
}
