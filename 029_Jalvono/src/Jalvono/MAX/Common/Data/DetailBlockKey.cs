/*
 * A key for a detail block, built from a noteblock id, a block id, a cell address and a section
 * id. The copy constructor and Clone take all four from any IBlockKey. Equality and hashing use
 * only the first three, so keys that differ only in SectionId match.
 */
using System;
using ElvaVio.OfficeConnect.Common;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Locates a detail block (tagged paragraph or table) within a noteblock, and a cell of it.
    /// </summary>
    [Serializable]
    public class DetailBlockKey : IBlockKey, ICloneable
    {
        public DetailBlockKey()
        {
        }

        public DetailBlockKey(IBlockKey copy)
        {
            // A null source gives a key with every member unset instead of an exception.
            if (copy != null)
            {
                this.NoteblockId = copy.NoteblockId;
                this.DetailBlockId = copy.DetailBlockId;
                this.DetailCellAddress = copy.DetailCellAddress;
                this.SectionId = copy.SectionId;
            }
        }

        public string NoteblockId { get; set; }

        public string DetailBlockId { get; set; }

        public CellAddress DetailCellAddress { get; set; }

        public string SectionId { get; set; }

        public object Clone()
        {
            return new DetailBlockKey(this);
        }

        public override bool Equals(object obj)
        {
            IBlockKey other = obj as IBlockKey;
            // Ids are compared with ordinal string equality, and two null ids count as equal.
            return other != null &&
                string.Equals(this.NoteblockId, other.NoteblockId) &&
                string.Equals(this.DetailBlockId, other.DetailBlockId) &&
                this.DetailCellAddress == other.DetailCellAddress;
        }

        public override int GetHashCode()
        {
            // Combines the members with the multiplier 397 and XOR, treating a null id as 0. It
            // covers the same three members as Equals, so equal keys hash alike.
            int hash = this.NoteblockId?.GetHashCode() ?? 0;
            hash = (hash * 397) ^ (this.DetailBlockId?.GetHashCode() ?? 0);
            return (hash * 397) ^ this.DetailCellAddress.GetHashCode();
        }
    }
}
