/*
 * Event data for inserting Count items at Index in table TableId, recording whether the insertion
 * came after that index and which sheet it was on.
 */
using System;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace Jalvono.MAX.Common.DataModel.Tagging
{
    public class InsertRangeArgs : EventArgs
    {
        public string TableId { get; set; }
        public int Index { get; set; }
        public int Count { get; set; }
        public bool InsertedAfter { get; set; }

        /// <summary>
        /// Get-only, so only the constructor sets it.
        /// </summary>
        public SheetInfo SheetInfo { get; }

        public InsertRangeArgs(string tableId, int index, int count, bool insertAfter, SheetInfo sheetInfo)
        {
            TableId = tableId;
            Index = index;
            Count = count;
            InsertedAfter = insertAfter;
            SheetInfo = sheetInfo;
        }
    }


}
