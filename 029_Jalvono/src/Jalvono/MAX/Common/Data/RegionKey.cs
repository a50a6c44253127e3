/*
 * RegionKey names a region of a sheet by sheet name, cell address and an optional block key. The
 * flags below classify the region from those two parts. Equals and GetHashCode use all three
 * fields, so a key can index a dictionary, as NoteblockInfo.GetAllMarkupByRegion does. The WCF
 * properties carry the XmlIgnore'd address and block key through serialization.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Identifies a region of a sheet: a cell, row or column, optionally within a detail block.
    /// </summary>
    [Serializable]
    public class RegionKey : IRegionKey
    {
        public RegionKey()
        {
        }

        public RegionKey(IBlockKey blockKey, string sheetName)
        {
            this.MyBlockKey = blockKey;
            this.SheetName = sheetName;
        }

        public RegionKey(IRegionKey copy)
        {
            if (copy == null)
            {
                throw new ArgumentNullException(nameof(copy));
            }

            this.SheetName = copy.SheetName;
            this.MyCellAddress = copy.MyCellAddress;
            // A new DetailBlockKey is built from the source's block key, so the copy and the
            // source hold different block key objects.
            this.MyBlockKey = copy.MyBlockKey != null ? new DetailBlockKey(copy.MyBlockKey) : null;
            this.BlockLocation = copy.BlockLocation;
        }

        public string SheetName { get; set; }

        [XmlIgnore]
        public CellAddress MyCellAddress { get; set; }

        [XmlIgnore]
        public IBlockKey MyBlockKey { get; set; }

        /// <summary>
        /// A region lies in a noteblock only when its block key names a noteblock id; IsValueRegion
        /// then keeps just cells outside noteblocks.
        /// </summary>
        public bool IsNoteblockRegion => this.MyBlockKey != null && !string.IsNullOrEmpty(this.MyBlockKey.NoteblockId);

        public bool IsRow => this.MyCellAddress.IsRow;

        public bool IsColumn => this.MyCellAddress.IsColumn;

        public bool IsCell => this.MyCellAddress.IsCell;

        /// <summary>
        /// Only a region with no block key and an empty address stands for the whole sheet.
        /// </summary>
        public bool IsSheetOnly => this.MyBlockKey == null && this.MyCellAddress.IsEmpty;

        public bool IsValueRegion => this.IsCell && !this.IsNoteblockRegion;

        public Point BlockLocation { get; set; }

        /// <summary>
        /// The cell address, for serialization.
        /// </summary>
        public CellAddress MyCellAddressWCF
        {
            get { return this.MyCellAddress; }
            set { this.MyCellAddress = value; }
        }

        /// <summary>
        /// The block key, for serialization.
        /// </summary>
        public DetailBlockKey MyBlockKeyWCF
        {
            // Any other IBlockKey is turned into a DetailBlockKey, so the serializer always gets
            // that concrete type; a null key stays null.
            get { return this.MyBlockKey as DetailBlockKey ?? (this.MyBlockKey != null ? new DetailBlockKey(this.MyBlockKey) : null); }
            set { this.MyBlockKey = value; }
        }

        public object Clone()
        {
            return new RegionKey(this);
        }

        public override bool Equals(object obj)
        {
            IRegionKey other = obj as IRegionKey;
            // Any IRegionKey can compare equal, not only a RegionKey; block keys compare through
            // their own Equals.
            return other != null &&
                string.Equals(this.SheetName, other.SheetName) &&
                this.MyCellAddress == other.MyCellAddress &&
                Equals(this.MyBlockKey, other.MyBlockKey);
        }

        public override int GetHashCode()
        {
            // The hash uses the same three fields as Equals, so equal keys hash equally; a null
            // sheet name or block key adds 0.
            int hash = this.SheetName?.GetHashCode() ?? 0;
            hash = (hash * 397) ^ this.MyCellAddress.GetHashCode();
            return (hash * 397) ^ (this.MyBlockKey?.GetHashCode() ?? 0);
        }
    }
}
