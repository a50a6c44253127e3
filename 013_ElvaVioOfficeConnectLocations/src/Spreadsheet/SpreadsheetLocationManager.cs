/*
 * Abstract base for spreadsheet location managers. Derived classes supply every asynchronous
 * operation plus UpdateLocation and CreateCache. This class turns XML into identities, makes empty
 * locations through LocationFactory, raises the two events, and provides each synchronous method
 * as a wrapper that starts the matching asynchronous call and blocks until it finishes. Because
 * the wrappers are virtual, a derived class can replace any of them with a directly synchronous
 * version. Events reach subscribers on the thread that raises them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    public abstract class SpreadsheetLocationManager : ILocationManager, ILocationManagerAsync
    {
        public event EventHandler<DuplicateLocationsFoundEventArgs> DuplicateLocationsFound;
        public event EventHandler<LocationsChangedEventArgs> LocationsChanged;

        /// <summary>
        /// Expects the element to carry an integer type attribute, which becomes the LocationType
        /// of the identity.
        /// </summary>
        public LocationInfoIdentity CreateIdentity(XElement locationElement)
        {
            if (locationElement == null)
            {
                throw new ArgumentNullException("locationElement");
            }

            return SpreadsheetLocationInfoIdentity.FromXml(locationElement);
        }

        /// <summary>
        /// The kind of location built is left to LocationFactory, which receives only the identity.
        /// </summary>
        public Location CreateEmptyLocation(LocationInfoIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            return LocationFactory.Create(identity);
        }

        protected void OnDuplicateLocationsFound(DuplicateLocationsFoundEventArgs e)
        {
            // With no subscribers the null-conditional call does nothing; an exception from a
            // handler propagates to the caller.
            DuplicateLocationsFound?.Invoke(this, e);
        }

        /// <summary>
        /// Reports a change for a whole workbook, leaving SheetName null and IsManuallyTriggered
        /// false. The event args are built only when someone subscribes, because ?. skips the whole
        /// call including its arguments, so an empty bookName throws only then.
        /// </summary>
        protected void OnLocationsChanged(string bookName)
        {
            LocationsChanged?.Invoke(this, new SpreadsheetLocationsChangedEventArgs(bookName));
        }

        /// <summary>
        /// Public counterpart for outside callers that marks the event as manually triggered. It
        /// checks its arguments up front, so bad input throws even with no subscribers, unlike the
        /// protected overload.
        /// </summary>
        public void OnLocationsChanged(LocationInfoIdentity identity, string bookName, string sheetName)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            if (String.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", "bookName");
            }

            if (String.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException("Value can't be null or empty.", "sheetName");
            }
            
            LocationsChanged?.Invoke(this, new SpreadsheetLocationsChangedEventArgs(bookName, sheetName, true));
        }

        /// <summary>
        /// Everything from here to CreateCache is left to derived classes, and the synchronous
        /// members below depend on these.
        /// </summary>
        public abstract Task<Location> CreateLocationAsync(ILocationInfo locationInfo);
        public abstract Task<Location> CreateLocationAsync(ILocationInfo locationInfo, bool addToDataContainer);
        public abstract Task<IEnumerable<CreateLocationResult>> CreateLocationsAsync(IEnumerable<CreateLocationArguments> locationInfo);
        public abstract Task CreateLocationsAsync(IEnumerable<ILocationInfo> locationInfo);
        /// <summary>
        /// UpdateLocation has no asynchronous form, so derived classes implement it directly.
        /// </summary>
        public abstract void UpdateLocation(Location location, ILocationInfo newLocationInfo);
        public abstract Task RemoveLocationAsync(Location location);
        public abstract Task RemoveLocationsAsync(IEnumerable<Location> locations);
        public abstract Task<Location> GetLocationAsync(ILocationInfo locationInfo);
        public abstract Task<Location> GetLocationAsync(ILocationInfo locationInfo, bool create);
        public abstract Task<Location> GetLocationAsync(ILocationInfo locationInfo, ILocationCache locationCache);
        public abstract Task<Location> GetLocationAsync(ILocationInfo locationInfo, bool create, ILocationCache locationCache);
        public abstract Task<IEnumerable<Location>> GetLocationsAsync(IEnumerable<ILocationInfo> locationsInfo);
        public abstract Task<IEnumerable<Location>> GetLocationsAsync(IEnumerable<ILocationInfo> locationsInfo, bool create);
        public abstract Task<IEnumerable<Location>> GetLocationsAsync(IEnumerable<ILocationInfo> locationsInfo, ILocationCache locationCache);
        public abstract Task<bool> ContainsLocationAsync(IEnumerable<ILocationInfo> locationsInfo);
        public abstract ILocationCache CreateCache();

        /// <summary>
        /// Each wrapper blocks the calling thread with GetAwaiter().GetResult(), which rethrows the
        /// task's own exception rather than wrapping it in an AggregateException.
        /// </summary>
        public virtual Location CreateLocation(ILocationInfo locationInfo)
        {
            // CreateLocation(info) returns exactly the Location that CreateLocationAsync(info)
            // completes with.
            return CreateLocationAsync(locationInfo).GetAwaiter().GetResult();
        }

        public virtual Location CreateLocation(ILocationInfo locationInfo, bool addToDataContainer)
        {
            return CreateLocationAsync(locationInfo, addToDataContainer).GetAwaiter().GetResult();
        }

        public virtual IEnumerable<CreateLocationResult> CreateLocations(IEnumerable<CreateLocationArguments> locationInfo)
        {
            return CreateLocationsAsync(locationInfo).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits for completion only, since the asynchronous form yields no result.
        /// </summary>
        public virtual void CreateLocations(IEnumerable<ILocationInfo> locationInfo)
        {
            CreateLocationsAsync(locationInfo).GetAwaiter().GetResult();
        }

        public virtual void RemoveLocation(Location location)
        {
            RemoveLocationAsync(location).GetAwaiter().GetResult();
        }

        public virtual void RemoveLocations(IEnumerable<Location> locations)
        {
            RemoveLocationsAsync(locations).GetAwaiter().GetResult();
        }

        public virtual Location GetLocation(ILocationInfo locationInfo)
        {
            return GetLocationAsync(locationInfo).GetAwaiter().GetResult();
        }

        public virtual Location GetLocation(ILocationInfo locationInfo, bool create)
        {
            return GetLocationAsync(locationInfo, create).GetAwaiter().GetResult();
        }

        public virtual Location GetLocation(ILocationInfo locationInfo, ILocationCache locationCache)
        {
            return GetLocationAsync(locationInfo, locationCache).GetAwaiter().GetResult();
        }

        public virtual Location GetLocation(ILocationInfo locationInfo, bool create, ILocationCache locationCache)
        {
            return GetLocationAsync(locationInfo, create, locationCache).GetAwaiter().GetResult();
        }

        public virtual IEnumerable<Location> GetLocations(IEnumerable<ILocationInfo> locationsInfo, bool create)
        {
            return GetLocationsAsync(locationsInfo, create).GetAwaiter().GetResult();
        }

        public virtual bool ContainsLocation(IEnumerable<ILocationInfo> locationsInfo)
        {
            return ContainsLocationAsync(locationsInfo).GetAwaiter().GetResult();
        }

        public virtual IEnumerable<Location> GetLocations(IEnumerable<ILocationInfo> locationsInfo)
        {
            return GetLocationsAsync(locationsInfo).GetAwaiter().GetResult();
        }

        public virtual IEnumerable<Location> GetLocations(IEnumerable<ILocationInfo> locationsInfo, ILocationCache locationCache)
        {
            return GetLocationsAsync(locationsInfo, locationCache).GetAwaiter().GetResult();
        }
    }
}
