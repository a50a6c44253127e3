using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Holds one location cache per sheet key.
    /// </summary>
    public class LocationCacheCollection
    {
        private readonly Dictionary<Guid, ILocationCache> caches = new Dictionary<Guid, ILocationCache>();

        /// <summary>
        /// Adds the cache of a sheet, replacing the one held for it before.
        /// </summary>
        public void AddCache(Guid sheetKey, ILocationCache locationCache)
        {
            this.caches[sheetKey] = locationCache ?? throw new ArgumentNullException(nameof(locationCache));
        }

        /// <summary>
        /// Returns the cache of the sheet, or null when none is held for it.
        /// </summary>
        public ILocationCache GetCache(Guid sheetKey)
        {
            return this.caches.TryGetValue(sheetKey, out var locationCache) ? locationCache : null;
        }

        /// <summary>
        /// Clears the cache of the sheet and forgets it; a sheet without a cache is ignored.
        /// </summary>
        public void RemoveCache(Guid sheetKey)
        {
            if (this.caches.TryGetValue(sheetKey, out var locationCache))
            {
                locationCache.Clear();
                this.caches.Remove(sheetKey);
            }
        }

        /// <summary>
        /// Clears every cache held and then forgets them.
        /// </summary>
        public void Clear()
        {
            foreach (var locationCache in this.caches.Values)
            {
                locationCache.Clear();
            }

            this.caches.Clear();
        }
    }
}
