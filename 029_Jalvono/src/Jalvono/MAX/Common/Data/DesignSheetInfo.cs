/*
 * A concrete design sheet that keeps its nuggets in three lists, for rows, columns and cells, and
 * exposes them as one sequence through Nuggets in that order. Clone runs the base copy, then
 * builds new lists that hold the same nugget objects. Adding to or removing from a clone's lists
 * therefore leaves the source lists alone, while changes made inside a nugget show in both.
 * Identity rests on SheetKey together with SavedName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// The stored form of a design sheet: its settings and its nuggets in rows, columns and cells.
    /// </summary>
    [Serializable]
    public class DesignSheetInfo : BaseDesignSheetInfo, ICloneable
    {
        public DesignSheetInfo()
        {
        }

        public DesignSheetInfo(string name)
            : base(name)
        {
        }

        protected DesignSheetInfo(DesignSheetInfo copy)
            : base(copy)
        {
            this.IsSummaryRowOnBottom = copy.IsSummaryRowOnBottom;
            this.IsSummaryColOnRight = copy.IsSummaryColOnRight;
            // The sheet-level nugget is shared with the source, not cloned.
            this.SheetLevelNuggetFolioCache = copy.SheetLevelNuggetFolioCache;
            this.RowNuggets = new List<NuggetFolioCache>(copy.RowNuggets);
            this.ColumnNuggets = new List<NuggetFolioCache>(copy.ColumnNuggets);
            this.CellNuggets = new List<NuggetFolioCache>(copy.CellNuggets);
        }

        public bool IsSummaryRowOnBottom { get; set; }

        public bool IsSummaryColOnRight { get; set; }

        public NuggetFolioCache SheetLevelNuggetFolioCache { get; set; }

        public List<NuggetFolioCache> RowNuggets { get; set; } = new List<NuggetFolioCache>();

        public List<NuggetFolioCache> ColumnNuggets { get; set; } = new List<NuggetFolioCache>();

        public List<NuggetFolioCache> CellNuggets { get; set; } = new List<NuggetFolioCache>();

        /// <summary>
        /// The concatenation is lazy, so it reflects items added later to these same lists.
        /// Enumerating it while one of them is modified throws.
        /// </summary>
        public override IEnumerable<NuggetFolioCache> Nuggets => this.RowNuggets.Concat(this.ColumnNuggets).Concat(this.CellNuggets);

        public void AddRowNugget(NuggetFolioCache nugget)
        {
            this.RowNuggets.Add(nugget);
        }

        public void AddColumnNugget(NuggetFolioCache nugget)
        {
            this.ColumnNuggets.Add(nugget);
        }

        public void AddCellNugget(NuggetFolioCache nugget)
        {
            this.CellNuggets.Add(nugget);
        }

        public override bool DeleteNugget(NuggetFolioCache nugget)
        {
            // The non-short-circuit | removes the nugget from every list that holds it, not only
            // the first. List.Remove drops just one match, so a nugget added twice to the same
            // list leaves one copy behind.
            return this.RowNuggets.Remove(nugget) | this.ColumnNuggets.Remove(nugget) | this.CellNuggets.Remove(nugget);
        }

        public override bool Equals(object obj)
        {
            DesignSheetInfo other = obj as DesignSheetInfo;
            // Sheets are equal when both key and saved name match. GetHashCode uses only the key,
            // so equal sheets always hash alike.
            return other != null && other.SheetKey == this.SheetKey && string.Equals(other.SavedName, this.SavedName);
        }

        public override int GetHashCode()
        {
            return this.SheetKey.GetHashCode();
        }

        public object Clone()
        {
            return new DesignSheetInfo(this);
        }
    }
}
