/*
 * Holds cell values with the range they are written into; the aggregators fill it through
 * AddRange, and callers can also add a value by row and column.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// Cell values to write into one range of a sheet.
    /// </summary>
    public class CellValueItemCollection : Collection<CellValueItem>
    {
        public CellValueItemCollection(RangeInfo rangeInfo)
        {
            // A range is required, so RangeInfo is never null for readers.
            this.RangeInfo = rangeInfo ?? throw new ArgumentNullException(nameof(rangeInfo));
        }

        public RangeInfo RangeInfo { get; }

        public void Add(int row, int column, CellValue cellValue)
        {
            this.Add(new CellValueItem(new CellAddress(row, column), cellValue));
        }

        public void AddRange(IEnumerable<CellValueItem> cellValueItems)
        {
            foreach (var cellValueItem in cellValueItems)
            {
                this.Add(cellValueItem);
            }
        }
    }
}
