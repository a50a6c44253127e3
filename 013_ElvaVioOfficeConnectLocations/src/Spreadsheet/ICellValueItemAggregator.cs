/*
 * Declares a collector that takes cell value items one at a time and hands them back as
 * collections.
 */
using ElvaVio.OfficeConnect.Common;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    public interface ICellValueItemAggregator
    {
        void AddItem(CellValueItem cellValueItem);

        IEnumerable<CellValueItemCollection> GetCellValueItems();
    }
}
