using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// Gathers cell values into one collection whose range is the smallest that holds them all.
    /// </summary>
    public class CellValueItemAggregator : ICellValueItemAggregator
    {
        private readonly List<CellValueItem> cellValueItems = new List<CellValueItem>();

        public void AddItem(CellValueItem cellValueItem)
        {
            this.cellValueItems.Add(cellValueItem);
        }

        /// <summary>
        /// Returns no collection when no value was added.
        /// </summary>
        public IEnumerable<CellValueItemCollection> GetCellValueItems()
        {
            if (this.cellValueItems.Count == 0)
            {
                yield break;
            }

            var rangeInfo = new RangeInfo(
                this.cellValueItems.Min(i => i.CellAddress.Row),
                this.cellValueItems.Min(i => i.CellAddress.Column),
                this.cellValueItems.Max(i => i.CellAddress.Row),
                this.cellValueItems.Max(i => i.CellAddress.Column));

            var collection = new CellValueItemCollection(rangeInfo);
            collection.AddRange(this.cellValueItems);
            yield return collection;
        }
    }
}
