using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Two collections of location infos are equal when they hold equal infos in the same order.
    /// </summary>
    public sealed class LocationInfoCollectionComparer : IEqualityComparer<IEnumerable<ILocationInfo>>
    {
        public static readonly LocationInfoCollectionComparer Instance = new LocationInfoCollectionComparer();

        private LocationInfoCollectionComparer()
        {
        }

        public bool Equals(IEnumerable<ILocationInfo> x, IEnumerable<ILocationInfo> y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            return x != null && y != null && x.SequenceEqual(y);
        }

        public int GetHashCode(IEnumerable<ILocationInfo> obj)
        {
            return obj == null ? 0 : GeneralUtility.CombineHashCodes(obj);
        }
    }
}
