/*
 * Shares one comparer that puts null first and leaves non-null pairs to the first location's
 * CompareTo; the Location < and > operators use it.
 */
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Orders locations as <see cref="Location.CompareTo(Location)" /> does; null sorts first.
    /// </summary>
    public sealed class LocationComparer : IComparer<Location>
    {
        public static readonly LocationComparer Instance = new LocationComparer();

        private LocationComparer()
        {
        }

        public int Compare(Location x, Location y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            if (x is null)
            {
                return -1;
            }

            // Here x is not null, so a null y sorts after it.
            return y is null ? 1 : x.CompareTo(y);
        }
    }
}
