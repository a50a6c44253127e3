/*
 * Returns the spreadsheet's selected locations through a one-entry cache. Derived classes supply a
 * cache key for the current selection and the code that enumerates its locations.
 * GetSelectedLocationsAsync compares the new key with the stored one and reuses the stored list on
 * a match; otherwise it enumerates, stores and returns a new list. The synchronous and
 * parameterless overloads all route to that method, with a default cap of 50000 locations.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public abstract class BaseLocationProvider:ILocationProvider, ILocationProviderAsync
    {
        protected int MaximumNumberOfCellLocationsAllowed { get; } = 50000;
        private IEnumerable<ILocationInfo> previousLocations;
        protected LocationRangeCacheKey SelectedLocationsKey { get; set; }

        protected abstract Task<LocationRangeCacheKey> GetCacheKey(int maximumCount);

        protected bool IsCached(LocationRangeCacheKey key)
        {
            Throw.IfNull(key, nameof(key));

            // An empty stored list never counts as a hit, so an empty selection is enumerated
            // again on every call even when the key is unchanged.
            return key.Equals(this.SelectedLocationsKey) && previousLocations != null
                                                           && !previousLocations.IsNullOrEmpty();
        }

        protected void SetCache(LocationRangeCacheKey key, IEnumerable<ILocationInfo> locations)
        {
            SelectedLocationsKey = key;
            previousLocations = locations;
        }

        public IEnumerable<ILocationInfo> GetSelectedLocations(int maximumCount)
        {
            // Note, although this method appears wasteful, it would be much more inefficient to reimplement &
            // test all the logic in GetSelectedLocationsAsync(). The sync methods are deprecated and should be removed as soon
            // as possible in favor of the async method.
            return this.GetSelectedLocationsAsync(maximumCount).GetAwaiter().GetResult();
        }

        public IEnumerable<ILocationInfo> GetSelectedLocations()
        {
            return GetSelectedLocations(MaximumNumberOfCellLocationsAllowed);
        }

        public async Task<IEnumerable<ILocationInfo>> GetSelectedLocationsAsync()
        {
            return await GetSelectedLocationsAsync(MaximumNumberOfCellLocationsAllowed).ConfigureAwait(false);
        }

        public async Task<IEnumerable<ILocationInfo>> GetSelectedLocationsAsync(int maximumCount)
        {
            var key = await GetCacheKey(maximumCount).ConfigureAwait(false);

            if (key == null)
            {
                // A null key returns an empty array and leaves the stored cache untouched.
                return [];
            }

            if (this.IsCached(key))
            {
                return previousLocations;
            }
            else
            {
                // ToList materializes the enumeration once, so a cache hit returns the same list
                // rather than running the derived enumeration again.
                var locations = (await GetSelectedLocationInfos(key, maximumCount).ConfigureAwait(false)).ToList();
                this.SetCache(key, locations);
                return locations;
            }
        }

        protected abstract Task<IEnumerable<ILocationInfo>> GetSelectedLocationInfos(
            LocationRangeCacheKey key, int maximumCount);
    }
}
