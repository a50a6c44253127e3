/*
 * Describes a sheet within a workbook by its sheet details and a book description built from the
 * workbook name.
 */
namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    public class SheetLocationInfo : LocationInfo
    {
        public override LocationInfoIdentity Identity
        {
            get
            {
                return SheetLocationInfoIdentity;
            }
        }

        public BookLocationInfo BookLocationInfo { get; }
        public SheetInfo SheetInfo { get; }

        /// <summary>
        /// Leaves BookLocationInfo null; only the public constructor fills it.
        /// </summary>
        internal SheetLocationInfo(SheetInfo sheetInfo)
        {
            this.SheetInfo = sheetInfo;
        }

        public SheetLocationInfo(SheetInfo sheetInfo, string bookName)
            : this(sheetInfo)
        {
            this.BookLocationInfo = new BookLocationInfo(bookName);
        }
    }
}
