/*
 * Orders explorer items for display. A SortIndex decides when both items have one and they differ.
 * Otherwise each region key is classed as row, column, cell or none, and different classes sort in
 * that order. Items of the same class compare by row, by column, or by row then column. For
 * noteblock items, chosen by the first item's explorer type, positions come from the block key's
 * detail cell address rather than the region's own cell address.
 */
using System;
using System.Collections.Generic;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Crossfire.Presenters.ReviewersGuide
{
    public class ExplorerComparer : IComparer<IExplorerItem>
    {
        public int Compare(IExplorerItem x, IExplorerItem y)
        {
            // Equal or missing sort indexes fall through to positional ordering, so indexed and
            // unindexed items are ordered by position.
            if (x.SortIndex.HasValue && y.SortIndex.HasValue && x.SortIndex.Value != y.SortIndex.Value)
                return x.SortIndex.Value.CompareTo(y.SortIndex.Value);

            var xType = GetRegionType(x.RegionKey);
            var yType = GetRegionType(y.RegionKey);
            
            // Same type.
            if (xType == yType)
            {
                switch (xType)
                {
                     case RegionType.Row:
                         return CompareRow(x.RegionKey, y.RegionKey, x.ExplorerType);
                    case RegionType.Col:
                        return CompareCol(x.RegionKey, y.RegionKey, x.ExplorerType);
                    case RegionType.Cell:
                        var rCompare = CompareRow(x.RegionKey, y.RegionKey, x.ExplorerType);
                        if (rCompare != 0)
                            return rCompare;

                        return CompareCol(x.RegionKey, y.RegionKey, x.ExplorerType);
                }
            }


            // Reached for different classes or two None keys: the enum order puts row items first
            // and keyless items last, and two None keys compare equal.
            return xType.CompareTo(yType);
        }

        private int CompareRow(IRegionKey x, IRegionKey y, ExplorerType explorerType)
        {
            if (explorerType == ExplorerType.Noteblock)
                return x.MyBlockKey.DetailCellAddress.Row.CompareTo(y.MyBlockKey.DetailCellAddress.Row);

            return x.MyCellAddress.Row.CompareTo(y.MyCellAddress.Row);
        }

        private int CompareCol(IRegionKey x, IRegionKey y, ExplorerType explorerType)
        {
            if (explorerType == ExplorerType.Noteblock)
                return x.MyBlockKey.DetailCellAddress.Column.CompareTo(y.MyBlockKey.DetailCellAddress.Column);
            return x.MyCellAddress.Column.CompareTo(y.MyCellAddress.Column);
        }

        private enum RegionType
        {
            Row , 
            Col, 
            Cell,
            None
        }

        /// <summary>
        /// Row and column both positive, or both zero, make a cell. A zero or negative row with a
        /// positive column makes a column, and a positive row with a zero or negative column makes
        /// a row. Any other mix, such as row 0 with column -1, throws.
        /// </summary>
        private RegionType GetRegionType(IRegionKey x)
        {
            if (x?.MyCellAddress == null)
                return RegionType.None;

            // Cell
            if ((x.MyCellAddress.Row == 0 && x.MyCellAddress.Column == 0)
                || (x.MyCellAddress.Row > 0 && x.MyCellAddress.Column > 0))
                return RegionType.Cell;

            // Col
            if (x.MyCellAddress.Row <= 0 && x.MyCellAddress.Column > 0)
                return RegionType.Col;

            //Row
            if (x.MyCellAddress.Row > 0 && x.MyCellAddress.Column <= 0)
                return RegionType.Row;
            
            throw new ArgumentException("Invalid region type");
        }
    }
}
