using System;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// A stored reference to a cell, row or column that follows it when rows or columns move. The
    /// key numbers the reference within its sheet; 0 means it is not stored yet.
    /// </summary>
    public class CellReferenceLocationInfo : LocationInfo
    {
        /// <summary>
        /// Creates a reference that is not stored yet.
        /// </summary>
        public CellReferenceLocationInfo(CellLocationInfo cellLocationInfo)
            : this(0, cellLocationInfo)
        {
        }

        public CellReferenceLocationInfo(int key, CellLocationInfo cellLocationInfo)
        {
            this.Key = key;
            this.CellLocationInfo = cellLocationInfo ?? throw new ArgumentNullException(nameof(cellLocationInfo));
        }

        public override LocationInfoIdentity Identity => CellReferenceLocationInfoIdentity;

        /// <summary>
        /// Gets the identity of the cell, row or column referenced.
        /// </summary>
        public override LocationInfoIdentity TargetIdentity => this.CellLocationInfo.Identity;

        public override LocationCategory Category => this.CellLocationInfo.Category;

        public int Key { get; }

        public CellLocationInfo CellLocationInfo { get; }

        /// <summary>
        /// Stored references are equal when they have the same key on the same sheet in the same
        /// category, wherever their cells have moved; references not stored yet are equal when
        /// they point at equal places.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CellReferenceLocationInfo other) || other.Key != this.Key)
            {
                return false;
            }

            if (this.Key == 0)
            {
                return this.CellLocationInfo.Equals(other.CellLocationInfo);
            }

            return other.CellLocationInfo.SheetLocationInfo.SheetInfo == this.CellLocationInfo.SheetLocationInfo.SheetInfo
                && other.Category == this.Category;
        }

        public override int GetHashCode()
        {
            return this.Key == 0
                ? this.CellLocationInfo.GetHashCode()
                : GeneralUtility.CombineHashCodes(this.Key, this.CellLocationInfo.SheetLocationInfo.SheetInfo, this.Category);
        }
    }
}
