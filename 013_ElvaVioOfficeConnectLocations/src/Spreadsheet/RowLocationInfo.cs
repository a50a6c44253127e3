/*
 * Represents a whole worksheet row as a cell location with column 0, so the location manager
 * stores and tracks it like any cell reference.
 */
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// A whole row of a worksheet; its cell address has column 0.
    /// </summary>
    public class RowLocationInfo : CellLocationInfo
    {
        public RowLocationInfo(int row, SheetInfo sheetInfo, string bookName)
            : this(row, sheetInfo, bookName, DefaultLocationCategory)
        {
        }

        public RowLocationInfo(int row, SheetInfo sheetInfo, string bookName, LocationCategory locationCategory)
            : base(new CellAddress(row, 0), sheetInfo, bookName, locationCategory)
        {
        }

        /// <summary>
        /// The row identity keeps a row apart from a cell location of the same sheet.
        /// </summary>
        public override LocationInfoIdentity Identity => RowLocationInfoIdentity;
    }
}
