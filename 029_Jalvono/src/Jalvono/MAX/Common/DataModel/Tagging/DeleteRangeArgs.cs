/*
 * Event data for deleting Count items at Index in table TableId, along with the deleting user,
 * noteblock and section identifiers, the start index for multi-cell blocks, and the sheet.
 */
using System;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace Jalvono.MAX.Common.DataModel.Tagging
{
    public class DeleteRangeArgs : EventArgs
    {
        public string TableId { get; set; }
        public int Index { get; set; }
        public int Count { get; set; }
        public string DeletingUser { get; set; }
        public string NoteblockId { get; set; }
        public string SectionName { get; set; }
        public string SectionId { get; set; }
        /// <summary>
        /// Get-only, so it can be set only through the constructor; every other value here can
        /// still be changed after construction.
        /// </summary>
        public SheetInfo SheetInfo { get; }

        /// <summary>
        /// For multi-cell-block demands, either the very first row or very first column
        /// </summary>
        public int DeleteStartIndex { get; set; }

        public DeleteRangeArgs(string tableId, int index, int count, string deletingUser, string noteBlockId, string sectionName, string sectionId, int deleteStartIndex, SheetInfo sheetInfo)
        {
            TableId = tableId;
            Index = index;
            Count = count;
            DeletingUser = deletingUser;
            NoteblockId = noteBlockId;
            SectionName = sectionName;
            SectionId = sectionId;
            DeleteStartIndex = deleteStartIndex;
            SheetInfo = sheetInfo;
        }
    }

  
}
