/*
 * Finds the report part defined at one or more spreadsheet cells. Each cell address is turned into
 * location info together with the book name and sheet id. The location manager then resolves that
 * info to a Location, using the sheet's location cache when the cache manager returns one for the
 * sheet id. The resolved location is looked up in the sheet's ReportSheetDefinition. The
 * synchronous overloads block on the async path. Two flags also ask for the group's primary
 * element and the part's hierarchy info, which come back wrapped in
 * ExtendedCoordinateCreationInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using Common = ElvaVio.Common;
using CoreCommon = ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    internal class PartDefinitionProvider
    {
        private readonly ILocationManagerAsync locationManager;
        /// <summary>
        /// Keyed by sheet id and consulted on every resolution; a sheet with no cache here falls
        /// back to uncached location lookups.
        /// </summary>
        private readonly CacheManager<Guid, ILocationCache> locationsCacheManager;

        public PartDefinitionProvider(
            ILocationManagerAsync locationManager,
            CacheManager<Guid, ILocationCache> locationCacheManager)
        {
            // Both dependencies are rejected at construction if null, so later calls use them
            // without further checks.
            this.locationManager = ElvaVio.Common.Throw.IfNull(locationManager, nameof(locationManager));
            this.locationsCacheManager = ElvaVio.Common.Throw.IfNull(locationCacheManager, nameof(locationCacheManager));
        }

        public async Task<ReportPart> GetPartAsync(string bookName, Sheet sheet, int row, int column)
        {
            LocationInfo info = LocationHelper.GetLocationInfo(bookName, new SheetInfo(sheet.Id), new CoreCommon.CellAddress(row, column));
            (ReportPart part, _) = await this.GetDefinitionAsync(sheet, info, false, false).ConfigureAwait(false);
            return part;
        }

        public ReportPart GetPart(string bookName, Sheet sheet, int row, int column)
        {
            (ReportPart part, _) = this.GetDefinition(bookName, sheet, row, column, false, false);
            return part;
        }

        /// <summary>
        /// Static because the caller already holds a resolved Location, so neither the location
        /// manager nor the cache is needed.
        /// </summary>
        public static ReportPart GetPart(Sheet sheet, Location location)
        {
            (ReportPart part, _) = GetDefinition(sheet, location, false, false);
            return part;
        }

        public async Task<IEnumerable<ReportPart>> GetPartsAsync(string bookName, Sheet sheet, IEnumerable<CoreCommon.CellAddress> cellAddresses)
        {
            return await this.GetDefinitionAsync(bookName, sheet, cellAddresses, false, false).ConfigureAwait(false);
        }

        public (ReportPart?, ExtendedCoordinateCreationInfo) GetDefinition(
            string bookName,
            Sheet sheet,
            int row,
            int column,
            bool getGroupElement,
            bool getHierarchyInfo)
        {
            LocationInfo locationInfo = LocationHelper.GetLocationInfo(bookName, new SheetInfo(sheet.Id), new CoreCommon.CellAddress(row, column));
            return this.GetDefinition(sheet, locationInfo, getGroupElement, getHierarchyInfo);
        }

        public (ReportPart?, ExtendedCoordinateCreationInfo) GetDefinition(
            Sheet sheet,
            ILocationInfo locationInfo,
            bool getGroupElement,
            bool getHierarchyInfo)
        {
            // Blocks the calling thread until the async path finishes; the awaits in that path use
            // ConfigureAwait(false), so their continuations do not resume on the caller's captured
            // context.
            return this.GetDefinitionAsync(sheet, locationInfo, getGroupElement, getHierarchyInfo).GetAwaiter().GetResult();
        }

        public async Task<(ReportPart?, ExtendedCoordinateCreationInfo)> GetDefinitionAsync(
            Sheet sheet,
            ILocationInfo locationInfo,
            bool getGroupElement,
            bool getHierarchyInfo)
        {
            Location? location;

            // The cache is fetched on each call rather than stored, so it reflects whatever the
            // cache manager holds for this sheet at that moment.
            var cache = this.GetCache(sheet.Id);
            if (cache != null)
            {
                location = await this.locationManager.GetLocationAsync(locationInfo, cache).ConfigureAwait(false);
            }
            else
            {
                location = await this.locationManager.GetLocationAsync(locationInfo).ConfigureAwait(false);
            }
            return GetDefinition(sheet, location, getGroupElement, getHierarchyInfo);
        }

        public static (ReportPart?, ExtendedCoordinateCreationInfo) GetDefinition(
            Sheet sheet,
            Location location,
            bool getGroupElement,
            bool getHierarchyInfo)
        {
            var definition = sheet.GetDefinition<ReportSheetDefinition>();
            // A sheet without a report definition is not an error: it yields a null part and an
            // empty info object.
            if (definition is null)
            {
                return (null, new ExtendedCoordinateCreationInfo());
            }
            var part = definition.GetPart(location);
            // The group element is computed only when requested. The null-conditional chain gives
            // null when there is no group, no primary element set, or an empty set; otherwise the
            // first element is taken.
            var groupElement = getGroupElement ? definition.GetGroup(location)?.GetPrimaryElementSet(location)?.FirstOrDefault() : null;
            ReportPartHierarchyInfo? hierarchyInfo = null;
            // Hierarchy info is built from the part, so it stays null when no part is found, even
            // if it was requested.
            if (getHierarchyInfo && part != null)
            {
                hierarchyInfo = definition.GetHierarchyInfo(part);
            }
            return (part, new ExtendedCoordinateCreationInfo(groupElement, hierarchyInfo));
        }

        private async Task<IEnumerable<ReportPart>> GetDefinitionAsync(
            string bookName,
            Sheet sheet,
            IEnumerable<CoreCommon.CellAddress> cellAddresses,
            bool getGroupElement,
            bool getHierarchyInfo)
        {
            // Select is deferred, so the location infos are built only when the location manager
            // enumerates them.
            IEnumerable<LocationInfo> info = cellAddresses.Select(c => LocationHelper.GetLocationInfo(bookName, new SheetInfo(sheet.Id), c));
            IEnumerable<Location> locations = Array.Empty<Location>();

            var cache = this.GetCache(sheet.Id);
            if (cache != null)
            {
                locations = await this.locationManager.GetLocationsAsync(info, cache).ConfigureAwait(false);
            }
            else
            {
                locations = await this.locationManager.GetLocationsAsync(info).ConfigureAwait(false);
            }

            // The local iterator is lazy: GetDefinition runs for each location only as the
            // returned sequence is enumerated, and it runs again on every enumeration. Locations
            // without a part are skipped. For example, three addresses where the second has no
            // part yield two parts, so positions no longer line up with the input addresses.
            IEnumerable<ReportPart> GetParts()
            {
                foreach (var location in locations)
                {
                    var part = GetDefinition(sheet, location, getGroupElement, getHierarchyInfo).Item1;
                    if (part is null)
                    {
                        continue;
                    }

                    yield return part;
                }
            }
            return GetParts();
        }

        private ILocationCache? GetCache(Guid Key)
        {
            return this.locationsCacheManager.GetCache(Key);
        }
    }
}
