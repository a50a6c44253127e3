/*
 * Declares the synchronous face of location management, layered on the asynchronous contract it
 * extends. Locations are created, updated, removed and looked up from their ILocationInfo
 * descriptions, optionally through a caller-supplied cache. Listeners learn through two events
 * when locations change or duplicates turn up. Locations can also start from XML, by way of an
 * identity read from an element and an empty location built from that identity.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ElvaVio.OfficeConnect.Locations
{
    public interface ILocationManager : ILocationManagerAsync
    {
        event EventHandler<LocationsChangedEventArgs> LocationsChanged;
        event EventHandler<DuplicateLocationsFoundEventArgs> DuplicateLocationsFound;
        Location CreateLocation(ILocationInfo locationInfo);
        Location CreateLocation(ILocationInfo locationInfo, bool addToDataContainer);
        IEnumerable<CreateLocationResult> CreateLocations(IEnumerable<CreateLocationArguments> locationInfo);
        void CreateLocations(IEnumerable<ILocationInfo> locationInfo);
        /// <summary>
        /// UpdateLocation has no asynchronous counterpart in the extended interface.
        /// </summary>
        void UpdateLocation(Location location, ILocationInfo newLocationInfo);
        void RemoveLocation(Location location);
        void RemoveLocations(IEnumerable<Location> locations);
        Location GetLocation(ILocationInfo locationInfo);
        Location GetLocation(ILocationInfo locationInfo, bool create);
        /// <summary>
        /// The cache overloads accept an ILocationCache, the type that CreateCache on the
        /// asynchronous contract produces.
        /// </summary>
        Location GetLocation(ILocationInfo locationInfo, ILocationCache locationCache);
        Location GetLocation(ILocationInfo locationInfo, bool create, ILocationCache locationCache);
        IEnumerable<Location> GetLocations(IEnumerable<ILocationInfo> locationsInfo);
        IEnumerable<Location> GetLocations(IEnumerable<ILocationInfo> locationsInfo, bool create);
        IEnumerable<Location> GetLocations(IEnumerable<ILocationInfo> locationsInfo, ILocationCache locationCache);
        bool ContainsLocation(IEnumerable<ILocationInfo> locationsInfo);
        LocationInfoIdentity CreateIdentity(XElement locationElement);
        Location CreateEmptyLocation(LocationInfoIdentity identity);
        void OnLocationsChanged(LocationInfoIdentity identity, string bookName, string sheetName);
    }
}
