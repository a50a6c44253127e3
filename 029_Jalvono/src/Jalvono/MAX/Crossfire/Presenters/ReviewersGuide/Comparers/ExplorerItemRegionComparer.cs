/*
 * Counts two explorer items as equal when their region keys are equal, and hashes by the same key
 * so the two agree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Crossfire.Presenters.ReviewersGuide.Comparers
{
    public class ExplorerItemRegionComparer : IEqualityComparer<IExplorerItem>
    {
        public bool Equals(IExplorerItem x, IExplorerItem y)
        {
            // Any null, even two nulls, counts as unequal.
            if (x == null || y == null)
                return false;

            if (ReferenceEquals(x, y))
                return true;
            
            return x.RegionKey.Equals(y.RegionKey);
        }

        public int GetHashCode(IExplorerItem obj)
        {
            return obj.RegionKey.GetHashCode();
        }
    }
}
