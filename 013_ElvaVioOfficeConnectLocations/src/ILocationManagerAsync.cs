/*
 * Declares the asynchronous location operations: creating one or many locations, with an optional
 * flag for adding them to a data container, removing them, looking them up singly or in batches
 * with optional creation and an optional cache, and testing a set of descriptions for containment.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Locations
{
    public interface ILocationManagerAsync
    {
        Task<Location> CreateLocationAsync(ILocationInfo locationInfo);
        Task<Location> CreateLocationAsync(ILocationInfo locationInfo, bool addToDataContainer);
        Task<IEnumerable<CreateLocationResult>> CreateLocationsAsync(IEnumerable<CreateLocationArguments> locationInfo);
        Task CreateLocationsAsync(IEnumerable<ILocationInfo> locationInfo);
        Task RemoveLocationAsync(Location location);
        Task RemoveLocationsAsync(IEnumerable<Location> locations);
        Task<Location> GetLocationAsync(ILocationInfo locationInfo);
        Task<Location> GetLocationAsync(ILocationInfo locationInfo, bool shouldCreateLocation);
        Task<Location> GetLocationAsync(ILocationInfo locationInfo, ILocationCache locationCache);
        Task<Location> GetLocationAsync(ILocationInfo locationInfo, bool create, ILocationCache locationCache);
        Task<IEnumerable<Location>> GetLocationsAsync(IEnumerable<ILocationInfo> locationsInfo);
        Task<IEnumerable<Location>> GetLocationsAsync(IEnumerable<ILocationInfo> locationsInfo, bool create);
        Task<IEnumerable<Location>> GetLocationsAsync(IEnumerable<ILocationInfo> locationsInfo, ILocationCache locationCache);
        Task<bool> ContainsLocationAsync(IEnumerable<ILocationInfo> locationsInfo);
        /// <summary>
        /// CreateCache is the only synchronous member, and its result is what the cache-taking
        /// overloads accept.
        /// </summary>
        ILocationCache CreateCache();
    }
}
