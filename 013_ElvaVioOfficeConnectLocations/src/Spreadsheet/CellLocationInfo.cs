using System;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// A cell of a worksheet. Rows and columns are cells whose column or row part is 0.
    /// </summary>
    public class CellLocationInfo : LocationInfo
    {
        private readonly LocationCategory category;

        public CellLocationInfo(CellAddress cellAddress, SheetInfo sheetInfo, string bookName, LocationCategory locationCategory)
        {
            this.CellAddress = cellAddress;
            this.SheetLocationInfo = new SheetLocationInfo(sheetInfo ?? throw new ArgumentNullException(nameof(sheetInfo)), bookName);
            this.category = locationCategory ?? throw new ArgumentNullException(nameof(locationCategory));
        }

        public override LocationInfoIdentity Identity => CellLocationInfoIdentity;

        public override LocationCategory Category => this.category;

        public CellAddress CellAddress { get; }

        public SheetLocationInfo SheetLocationInfo { get; }

        public BookLocationInfo BookLocationInfo => this.SheetLocationInfo.BookLocationInfo;

        /// <summary>
        /// Equal infos are of the same kind, on the same sheet, at the same address and in the same
        /// category.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is CellLocationInfo other
                && other.Identity == this.Identity
                && other.CellAddress == this.CellAddress
                && other.SheetLocationInfo.SheetInfo == this.SheetLocationInfo.SheetInfo
                && other.Category == this.Category;
        }

        public override int GetHashCode()
        {
            return GeneralUtility.CombineHashCodes(this.Identity, this.CellAddress, this.SheetLocationInfo.SheetInfo, this.Category);
        }
    }
}
