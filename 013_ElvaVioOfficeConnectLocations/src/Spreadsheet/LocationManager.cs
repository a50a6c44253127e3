using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// Keeps the cells, rows and columns of a workbook as cell references in a
    /// <see cref="ICellReferenceInfoDataSource" />, so that a location follows its cell when rows
    /// or columns are inserted or deleted. Sheet and book locations are not stored.
    /// </summary>
    public class LocationManager : SpreadsheetLocationManager
    {
        private readonly ICellReferenceInfoDataSource cellReferenceInfoDataSource;

        public LocationManager(ICellReferenceInfoDataSource cellReferenceInfoDataSource)
        {
            this.cellReferenceInfoDataSource = cellReferenceInfoDataSource ?? throw new ArgumentNullException(nameof(cellReferenceInfoDataSource));
            this.cellReferenceInfoDataSource.CellReferencesChanged += (sender, e) => this.OnLocationsChanged(e.BookName);
        }

        /// <summary>
        /// Gets or sets the location manager of the host, for the code that has no other way to
        /// reach it. The host sets it at start-up.
        /// </summary>
        public static ILocationManager Instance { get; set; }

        public override Task<Location> CreateLocationAsync(ILocationInfo locationInfo)
        {
            return this.CreateLocationAsync(locationInfo, true);
        }

        /// <summary>
        /// Creates the location; with addToDataContainer false it is not stored and holds the info
        /// as given.
        /// </summary>
        public override async Task<Location> CreateLocationAsync(ILocationInfo locationInfo, bool addToDataContainer)
        {
            if (!addToDataContainer)
            {
                return LocationFactory.Create(locationInfo);
            }

            var results = await this.CreateLocationsAsync(new[] { new CreateLocationArguments(locationInfo) }).ConfigureAwait(false);
            return results.FirstOrDefault()?.Location;
        }

        public override async Task<IEnumerable<CreateLocationResult>> CreateLocationsAsync(IEnumerable<CreateLocationArguments> locationInfo)
        {
            var results = new List<CreateLocationResult>();
            var cellReferences = new List<CreateCellReferenceArguments<Guid>>();

            foreach (var arguments in locationInfo)
            {
                var cellReference = ToCellReference(arguments.LocationInfo);
                if (cellReference == null)
                {
                    results.Add(new CreateLocationResult(LocationFactory.Create(arguments.LocationInfo), arguments.CorrelationId));
                }
                else
                {
                    // A cell that already holds a stored reference keeps it, so that what is kept
                    // at that place (a report part) is found again through the location.
                    CellLocationInfo cell = cellReference.CellLocationInfo;
                    CellReferenceLocationInfo stored = await this.cellReferenceInfoDataSource.GetLocationAsync(cell.BookLocationInfo?.BookName, cell.SheetLocationInfo.SheetInfo, cell.CellAddress, cell.Category).ConfigureAwait(false);
                    if (stored != null)
                    {
                        results.Add(new CreateLocationResult(LocationFactory.Create(stored), arguments.CorrelationId));
                    }
                    else
                    {
                        cellReferences.Add(new CreateCellReferenceArguments<Guid>(arguments.CorrelationId, new CellReferenceLocationInfo(cellReference.CellLocationInfo)));
                    }
                }
            }

            if (cellReferences.Count > 0)
            {
                var created = await this.cellReferenceInfoDataSource.AddLocationsAsync(cellReferences).ConfigureAwait(false);
                results.AddRange(created.Select(c => new CreateLocationResult(LocationFactory.Create(c.LocationInfo), c.CorrelationId)));
            }

            return results;
        }

        public override Task CreateLocationsAsync(IEnumerable<ILocationInfo> locationInfo)
        {
            return this.CreateLocationsAsync(locationInfo.Select(l => new CreateLocationArguments(l)));
        }

        /// <summary>
        /// Points the location at the new place; a stored reference is replaced by a new one.
        /// </summary>
        public override void UpdateLocation(Location location, ILocationInfo newLocationInfo)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            this.RemoveLocation(location);

            var cellReference = ToCellReference(newLocationInfo);
            location.Update(cellReference == null
                ? newLocationInfo
                : this.cellReferenceInfoDataSource.AddLocationAsync(new CellReferenceLocationInfo(cellReference.CellLocationInfo)).GetAwaiter().GetResult());
        }

        public override Task RemoveLocationAsync(Location location)
        {
            return this.RemoveLocationsAsync(new[] { location });
        }

        /// <summary>
        /// Deletes the stored references of the locations; other locations are not stored.
        /// </summary>
        public override Task RemoveLocationsAsync(IEnumerable<Location> locations)
        {
            var cellReferences = locations
                .Select(l => l?.LocationInfo as CellReferenceLocationInfo)
                .Where(l => l != null && l.Key != 0)
                .ToList();

            return cellReferences.Count == 0
                ? Task.CompletedTask
                : this.cellReferenceInfoDataSource.DeleteLocationsAsync(cellReferences);
        }

        public override Task<Location> GetLocationAsync(ILocationInfo locationInfo)
        {
            return this.GetLocationAsync(locationInfo, false, null);
        }

        public override Task<Location> GetLocationAsync(ILocationInfo locationInfo, bool create)
        {
            return this.GetLocationAsync(locationInfo, create, null);
        }

        public override Task<Location> GetLocationAsync(ILocationInfo locationInfo, ILocationCache locationCache)
        {
            return this.GetLocationAsync(locationInfo, false, locationCache);
        }

        /// <summary>
        /// Finds the stored reference of the info: by key when the info is a stored reference,
        /// else by address. Returns null when there is none and create is false. Sheet and book
        /// infos give a location that holds them.
        /// </summary>
        public override async Task<Location> GetLocationAsync(ILocationInfo locationInfo, bool create, ILocationCache locationCache)
        {
            var cellReference = ToCellReference(locationInfo);
            if (cellReference == null)
            {
                return LocationFactory.Create(locationInfo);
            }

            var found = await this.FindAsync(cellReference, locationCache as LocationCache).ConfigureAwait(false);
            if (found == null && create)
            {
                found = await this.cellReferenceInfoDataSource.AddLocationAsync(new CellReferenceLocationInfo(cellReference.CellLocationInfo)).ConfigureAwait(false);
                locationCache?.Clear();
            }

            // A cell with no stored reference gives a location that is not stored, holding the
            // info as given: nothing is kept at it.
            return found == null ? LocationFactory.Create(cellReference.CellLocationInfo) : LocationFactory.Create(found);
        }

        public override Task<IEnumerable<Location>> GetLocationsAsync(IEnumerable<ILocationInfo> locationsInfo)
        {
            return this.GetLocationsAsync(locationsInfo, false, this.CreateCache());
        }

        public override Task<IEnumerable<Location>> GetLocationsAsync(IEnumerable<ILocationInfo> locationsInfo, bool create)
        {
            return this.GetLocationsAsync(locationsInfo, create, this.CreateCache());
        }

        public override Task<IEnumerable<Location>> GetLocationsAsync(IEnumerable<ILocationInfo> locationsInfo, ILocationCache locationCache)
        {
            return this.GetLocationsAsync(locationsInfo, false, locationCache);
        }

        /// <summary>
        /// True when every info has a stored location.
        /// </summary>
        public override async Task<bool> ContainsLocationAsync(IEnumerable<ILocationInfo> locationsInfo)
        {
            var cache = new LocationCache();
            foreach (var locationInfo in locationsInfo)
            {
                var cellReference = ToCellReference(locationInfo);
                if (cellReference == null || await this.FindAsync(cellReference, cache).ConfigureAwait(false) == null)
                {
                    return false;
                }
            }

            return true;
        }

        public override ILocationCache CreateCache()
        {
            return new LocationCache();
        }

        /// <summary>
        /// Returns the locations found, and, with create, the new ones of the infos not found,
        /// which are stored together at the end.
        /// </summary>
        private async Task<IEnumerable<Location>> GetLocationsAsync(IEnumerable<ILocationInfo> locationsInfo, bool create, ILocationCache locationCache)
        {
            var result = new List<Location>();
            var missing = new List<CellReferenceLocationInfo>();

            foreach (var locationInfo in locationsInfo)
            {
                var cellReference = ToCellReference(locationInfo);
                var found = cellReference == null ? null : await this.FindAsync(cellReference, locationCache as LocationCache).ConfigureAwait(false);
                if (cellReference == null || found != null)
                {
                    result.Add(LocationFactory.Create(found ?? locationInfo));
                }
                else if (create)
                {
                    missing.Add(new CellReferenceLocationInfo(cellReference.CellLocationInfo));
                }
            }

            if (missing.Count > 0)
            {
                var created = await this.cellReferenceInfoDataSource.AddLocationsAsync(missing).ConfigureAwait(false);
                result.AddRange(created.Select(LocationFactory.Create));
                locationCache?.Clear();
            }

            return result;
        }

        private async Task<CellReferenceLocationInfo> FindAsync(CellReferenceLocationInfo cellReference, LocationCache locationCache)
        {
            var cellLocationInfo = cellReference.CellLocationInfo;
            string bookName = cellLocationInfo.BookLocationInfo?.BookName;
            var sheetInfo = cellLocationInfo.SheetLocationInfo.SheetInfo;
            var category = cellReference.Category;

            if (locationCache == null)
            {
                return cellReference.Key != 0
                    ? await this.cellReferenceInfoDataSource.GetLocationAsync(bookName, sheetInfo, cellReference.Key, category).ConfigureAwait(false)
                    : await this.cellReferenceInfoDataSource.GetLocationAsync(bookName, sheetInfo, cellLocationInfo.CellAddress, category).ConfigureAwait(false);
            }

            var collection = await locationCache.GetCollectionAsync(bookName, sheetInfo, category, () => this.ReadCollectionAsync(bookName, sheetInfo, category)).ConfigureAwait(false);
            if (cellReference.Key != 0)
            {
                return collection.Contains(cellReference.Key) ? collection[cellReference.Key] : null;
            }

            return collection.FirstOrDefault(l => l.CellLocationInfo.CellAddress == cellLocationInfo.CellAddress);
        }

        private async Task<CellReferenceLocationInfoCollection> ReadCollectionAsync(string bookName, SheetInfo sheetInfo, LocationCategory category)
        {
            var collection = await this.cellReferenceInfoDataSource.GetLocationInfoCollectionAsync(bookName, sheetInfo, category).ConfigureAwait(false);
            if (collection.DuplicateLocations.Any())
            {
                this.OnDuplicateLocationsFound(new DuplicateLocationsFoundEventArgs(collection.DuplicateLocations.ToList()));
            }

            return collection;
        }

        /// <summary>
        /// Returns the info as a cell reference, or null for an info that is not a cell, row or
        /// column.
        /// </summary>
        private static CellReferenceLocationInfo ToCellReference(ILocationInfo locationInfo)
        {
            switch (locationInfo)
            {
                case CellReferenceLocationInfo cellReferenceLocationInfo:
                    return cellReferenceLocationInfo;
                case CellLocationInfo cellLocationInfo:
                    return new CellReferenceLocationInfo(cellLocationInfo);
                default:
                    return null;
            }
        }
    }
}
