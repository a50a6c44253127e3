/*
 * Describes a whole column as a cell info whose address has row 0; its own identity keeps it apart
 * from a cell info at that address.
 */
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// A whole column of a worksheet; its cell address has row 0.
    /// </summary>
    public class ColumnLocationInfo : CellLocationInfo
    {
        /// <summary>
        /// Takes the default category when none is given.
        /// </summary>
        public ColumnLocationInfo(int column, SheetInfo sheetInfo, string bookName)
            : this(column, sheetInfo, bookName, DefaultLocationCategory)
        {
        }

        public ColumnLocationInfo(int column, SheetInfo sheetInfo, string bookName, LocationCategory locationCategory)
            : base(new CellAddress(0, column), sheetInfo, bookName, locationCategory)
        {
        }

        public override LocationInfoIdentity Identity => ColumnLocationInfoIdentity;
    }
}
