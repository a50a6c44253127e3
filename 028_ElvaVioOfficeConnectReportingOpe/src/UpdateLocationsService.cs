using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Implements IUpdateLocationsService. You should have one of these for each
    /// workbook. The class uses an instance of ILocationManager to retrieve stable
    /// id of the location by the current address. It also uses an instance of 
    /// Document to provide access to the report information (sheets, parts, etc.)
    /// </summary>
    public class UpdateLocationsService : IUpdateLocationsService
    {
        /// <summary>
        /// Only the async location manager is taken, so the synchronous entry points below block on
        /// its tasks instead of calling a synchronous API.
        /// </summary>
        private readonly ILocationManagerAsync locationManager;
        private readonly IDocumentEventInvoker documentEventInvoker;
        private readonly Document document;
        /// <summary>
        /// When true, sheets are updated silently and OnSheetChanged is never raised, whatever
        /// changed. The three-argument constructor leaves it false.
        /// </summary>
        private readonly bool suppressDocumentEvents;

        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>        
        /// <param name="locationManager">Locations manager</param>        
        /// <param name="documentEventInvoker">Document event invoker</param>
        /// <param name="document">Reporting workbook</param>
        /// <exception cref="ArgumentNullException">Any of the parameters is null</exception>
        public UpdateLocationsService(ILocationManagerAsync locationManager, IDocumentEventInvoker documentEventInvoker, Document document)
        {
            this.locationManager = Throw.IfNull(locationManager, nameof(locationManager));
            this.documentEventInvoker = Throw.IfNull(documentEventInvoker, nameof(documentEventInvoker));
            this.document = Throw.IfNull(document, nameof(document));
        }

        /// <inheritdoc/>
        public UpdateLocationsService(ILocationManagerAsync locationManager, IDocumentEventInvoker documentEventInvoker, Document document, bool suppressDocumentEvents)
            : this(locationManager, documentEventInvoker, document)
        {
            // The base constructor runs first, so null checks on the other arguments happen before
            // this flag is stored.
            this.suppressDocumentEvents = suppressDocumentEvents;
        }

        /// <summary>
        /// Update all report parts in the workbook to the latest location. The latest location is identified by the stable id stored with the location.
        /// </summary>
        /// <param name="bookName">Name of file</param>
        /// <param name="deletePartsWithoutLocation">delete parts that do not have a matching location</param>
        public void Update(string bookName, bool deletePartsWithoutLocation)
        {
            // This blocks the calling thread until the async update finishes. The awaited calls
            // use ConfigureAwait(false), so they do not need the caller's context to resume.
            UpdateAsync(bookName, deletePartsWithoutLocation).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Update all report parts in the workbook to the latest location. The latest location is identified by the stable id stored with the location.
        /// </summary>
        /// <param name="bookName">Name of file</param>
        /// <param name="deletePartsWithoutLocation">delete parts that do not have a matching location</param>
        public async Task UpdateAsync(string bookName, bool deletePartsWithoutLocation)
        {
            LocationCacheCollection locationCaches = await UpdateAndGetLocationCachesAsync(bookName, deletePartsWithoutLocation).ConfigureAwait(false);
            // The caches are only needed during the update. They are cleared here because this
            // overload does not hand them back. A null result is tolerated.
            locationCaches?.Clear();
        }

        /// <summary>
        /// Update a report sheet definition to the latest report part and hierarchy locations. Uses the name of the file
        /// associated with this class and the report sheet definitions location info to get the latest locations.
        /// This method will:
        ///  - delete parts in that report sheet definition that cannot be located
        ///  - delete hierarchy if any part location has been changed.
        /// </summary>
        /// <param name="bookName">Name of file containing a report sheet definition.</param>
        /// <param name="sheet">Sheet to update</param>
        /// <param name="deletePartsWithoutLocation">delete parts that do not have a matching location</param>
        public void Update(string bookName, Sheet sheet, bool deletePartsWithoutLocation)
        {
            UpdateAsync(bookName, sheet, deletePartsWithoutLocation).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Update a report sheet definition to the latest report part and hierarchy locations. Uses the name of the file
        /// associated with this class and the report sheet definitions location info to get the latest locations.
        /// This method will:
        ///  - delete parts in that report sheet definition that cannot be located
        ///  - delete hierarchy if any part location has been changed.
        /// </summary>
        /// <param name="bookName">Name of file containing a report sheet definition.</param>
        /// <param name="sheet">Sheet to update</param>
        /// <param name="deletePartsWithoutLocation">delete parts that do not have a matching location</param>
        public async Task UpdateAsync(string bookName, Sheet sheet, bool deletePartsWithoutLocation) 
        {
            ILocationCache locationCache = await UpdateAndGetLocationCacheAsync(bookName, sheet, deletePartsWithoutLocation).ConfigureAwait(false);
            // Same as the workbook overload: the single sheet's cache is discarded once the update
            // is done.
            locationCache?.Clear();
        }

        /// <summary>
        /// Update all report sheet in the workbook to the latest report part and hierarchy locations. The latest locations
        /// are used for retrieving the location cache.
        /// </summary>
        /// <param name="bookName">Name of workbook</param>
        /// <param name="deletePartsWithoutLocation">delete parts that do not have a matching location</param>
        public LocationCacheCollection UpdateAndGetLocationCaches(string bookName, bool deletePartsWithoutLocation)
        {
            return UpdateAndGetLocationCachesAsync(bookName, deletePartsWithoutLocation).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Update all report sheet in the workbook to the latest report part and hierarchy locations. The latest locations
        /// are used for retrieving the location cache.
        /// </summary>
        /// <param name="bookName">Name of workbook</param>
        /// <param name="deletePartsWithoutLocation">delete parts that do not have a matching location</param>
        public async Task<LocationCacheCollection> UpdateAndGetLocationCachesAsync(string bookName, bool deletePartsWithoutLocation)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            LocationCacheCollection locationCaches = new LocationCacheCollection();
            
            // Sheets are processed one at a time. A sheet without a report definition is skipped
            // and gets no entry in the returned collection.
            await foreach (Sheet sheet in document.GetSheetsAsync().ConfigureAwait(false))
            {
                if (sheet.GetDefinition<ReportSheetDefinition>() == null)
                {
                    continue;
                }

                var locationCache = await UpdateAndGetLocationCacheAsync(bookName, sheet, deletePartsWithoutLocation)
                    .ConfigureAwait(false);

                // Caches are keyed by sheet id so that callers can look up the addresses resolved
                // for each sheet.
                locationCaches.AddCache(sheet.Id, locationCache);
            }
            return locationCaches;
        }

        /// <summary>
        /// Update a report sheet definition to the latest report part and hierarchy locations. Uses the name of the file
        /// associated with this class and the report sheet definitions location info to get the latest locations.
        /// This method will:
        ///  - delete parts in that report sheet definition that cannot be located
        ///  - delete hierarchy if any part location has been changed.
        /// </summary>
        /// <param name="bookName">Name of file containing a report sheet definition.</param>
        /// <param name="sheet">Sheet to update</param>
        /// <param name="deletePartsWithoutLocation">delete parts that do not have a matching location</param>
        public ILocationCache UpdateAndGetLocationCache(string bookName, Sheet sheet, bool deletePartsWithoutLocation)
        {
            return UpdateAndGetLocationCacheAsync(bookName, sheet, deletePartsWithoutLocation).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Update a report sheet definition to the latest report part and hierarchy locations. Uses the name of the file
        /// associated with this class and the report sheet definitions location info to get the latest locations.
        /// This method will:
        ///  - delete parts in that report sheet definition that cannot be located
        ///  - delete hierarchy if any part location has been changed.
        /// </summary>
        /// <param name="bookName">Name of file containing a report sheet definition.</param>
        /// <param name="sheet">Sheet to update</param>
        /// <param name="deletePartsWithoutLocation">delete parts that do not have a matching location</param>
        public async Task<ILocationCache> UpdateAndGetLocationCacheAsync(string bookName, Sheet sheet, bool deletePartsWithoutLocation)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // A fresh cache per sheet is shared by every lookup for that sheet's parts and
            // suppressions. It is returned to the caller even when nothing moved.
            ILocationCache locationCache = locationManager.CreateCache();
            try
            {
                // The event is opened before anything can throw, and the finally block always
                // closes it. Started and completed events therefore stay paired even when the
                // definition is missing.
                TimingEventSource.Log.EventStarted(EventType.UpdateParts, sheet.Id.ToString());
                ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                if (sheetDefinition == null)
                {
                    throw new InvalidOperationException("No report sheet definition found in the given sheet.");
                }

                // All lookups are done before any part is changed, so the parts are resolved
                // against their original locations. Suppression locations, however, are already
                // rewritten inside this call.
                UpdateLocationsInfo updateInfo = await GetUpdateLocationInfo(bookName, sheet, sheetDefinition, deletePartsWithoutLocation, locationCache).ConfigureAwait(false);

                bool locationChanged = false;

                //Update part and suppression locations
                foreach ((ReportPart part, Location location) in updateInfo.PartsToUpdate)
                {
                    part.Location = location;
                    locationChanged = true;
                }

                // Parts are removed only when the caller asks for it. Orphans are only collected
                // under the same flag, so this check also keeps the deletion explicit.
                if (deletePartsWithoutLocation)
                {
                    foreach (Part part in updateInfo.PartsToDelete)
                    {
#pragma warning disable CS0618 // Type or member is obsolete
                        if (sheetDefinition.RemovePart(part.Location))
                        {
                            locationChanged = true;
                        }
#pragma warning restore CS0618 // Type or member is obsolete
                    }
                }

                // Check for locations that belong to the report sheet and no longer have a report part associated with them. Those will be part of this list.
                var invalidHighlightLocations = ValidateHierarchiesHelper.GetInvalidHierarchies(sheetDefinition, updateInfo.PartsToUpdate.Select(p => p.Item1.Location));
                if (invalidHighlightLocations.Any())
                {
                    RemoveHierarchyAction.Execute(sheet, invalidHighlightLocations);
                }

                // The non-short-circuit & evaluates both operands. Both are plain booleans, so the
                // result is the same as with &&.
                if (!suppressDocumentEvents & locationChanged)
                {
                    // One event is raised per changed sheet, not one per part. The final false is
                    // passed as shown to SheetChangedEventArgs.
                    documentEventInvoker.OnSheetChanged(this, new SheetChangedEventArgs(sheet, document, false));
                }
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.UpdateParts, sheet.Id.ToString());
            }
            return locationCache;
        }

        /// <summary>
        /// Update all report sheet in the workbook to the latest report part and hierarchy locations. The latest locations
        /// are used for retrieving the location cache.
        /// </summary>
        /// <param name="bookName">Name of workbook</param>
        /// <param name="reportScope">Report scope</param>
        /// <param name="deletePartsWithoutLocation">delete parts that do not have a matching location</param>
        public async Task<LocationCacheCollection> UpdateAndGetLocationCachesAsync(string bookName, ReportScope reportScope, bool deletePartsWithoutLocation)
        {
            // This overload rejects whitespace-only names, while the other entry points only
            // reject null or empty names.
            Throw.IfNullOrWhiteSpace(bookName, nameof(bookName));
            Throw.IfNull(reportScope, nameof(reportScope));

            LocationCacheCollection caches = new LocationCacheCollection();

            foreach (Guid sheetId in reportScope.SheetIds)
            {
                Sheet sheet = await document.GetSheetAsync(sheetId).ConfigureAwait(false);
                // Sheet ids in the scope that no longer resolve to a sheet are skipped, so they
                // get no entry in the returned collection.
                if (sheet != null)
                {
                    var locationCache = await UpdateAndGetLocationCacheAsync(bookName, sheet, deletePartsWithoutLocation).ConfigureAwait(false);
                    caches.AddCache(sheetId, locationCache);
                }
            }

            return caches;
        }

        private async Task<UpdateLocationsInfo> GetUpdateLocationInfo(string bookName, Sheet sheet, ReportSheetDefinition sheetDefinition, bool deletePartsWithoutLocation, ILocationCache locationCache)
        {
            var orphanParts = new List<Part>();
            var partsToUpdate = new List<(ReportPart Part, Location Location)>();
            Guid sheetKey = sheet.Id;

            foreach (ReportPart part in sheetDefinition.GetParts()) 
            {
                // Get original location
                CellAddress originalAddress = part.Location.GetCellAddress();

                Location newLocation = await locationManager.GetLocationAsync(LocationHelper.GetLocationInfo(bookName, sheetKey, part.Location.LocationInfo), locationCache).ConfigureAwait(false);

                CellAddress newAddress = newLocation.GetCellAddress();

                // A part is an orphan only if it had an address and the lookup now returns none. A
                // part that was empty before and is still empty is left alone.
                if (deletePartsWithoutLocation && originalAddress != CellAddress.Empty && newAddress == CellAddress.Empty)
                {
                    orphanParts.Add(part);
                }

                // An empty new address never overwrites the stored location. A part that resolves
                // to the same address is not counted as updated.
                if (newAddress != CellAddress.Empty && originalAddress != newAddress)
                {
                    partsToUpdate.Add((part, newLocation));
                }

                // If the report part has suppression locations, make sure they are up to date as well.
                if (part.Suppressions.SuppressionLocations.Count > 0)
                {
                    await UpdateLocationsInSuppressions(bookName, sheetKey, part.Suppressions, locationCache).ConfigureAwait(false);
                }
            }

            return new UpdateLocationsInfo() { PartsToDelete = orphanParts, PartsToUpdate = partsToUpdate };
        }

        private async Task UpdateLocationsInSuppressions(string bookName, Guid sheetKey, PartSuppressions suppressions, ILocationCache locationCache)
        {
            async Task<Location> CreateNewLocationAsync(Location location)
            {
                // The final false is passed unchanged to CreateLocationAsync. The result is built
                // from the old location's info so that it can be handed to RemoveLocationsAsync.
                return await locationManager.CreateLocationAsync(
                    LocationHelper.GetLocationInfo(bookName, sheetKey, location.LocationInfo), false).ConfigureAwait(false);
            }

            var orphanLocations = new List<Location>();
            var newDependentRows = new List<Location>();
            bool locationsChanged = false;
            foreach (Location dependentRow in suppressions.SuppressionLocations)
            {
                // Get original location
                CellAddress originalAddress = dependentRow.GetCellAddress();

                Location newLocation = await locationManager.GetLocationAsync(LocationHelper.GetLocationInfo(bookName, sheetKey, dependentRow.LocationInfo), locationCache).ConfigureAwait(false);
                
                CellAddress newAddress = newLocation.GetCellAddress();

                // Remove row suppressed by report if location could not be found
                if (originalAddress != CellAddress.Empty && newAddress == CellAddress.Empty)
                {
                    orphanLocations.Add(await CreateNewLocationAsync(dependentRow).ConfigureAwait(false));
                    locationsChanged = true;
                }
                // Update suppressed row location if it could be found
                else if (newAddress != CellAddress.Empty)
                {
                    newDependentRows.Add(newLocation);
                    locationsChanged = true;
                }
                else
                {
                    // Rows that had no address and still have none are kept unchanged.
                    newDependentRows.Add(dependentRow);
                }
            }

            if (locationsChanged)
            {
                // The set is replaced wholesale, clear then add, so the list keeps the original
                // order minus the orphans.
                suppressions.ClearSuppressionLocations();
                suppressions.AddSuppressionLocations(newDependentRows);
            }

            if (orphanLocations.Count > 0)
            {
                // Removal is batched after the loop so that the loop never removes locations while
                // it is still looking others up.
                await locationManager.RemoveLocationsAsync(orphanLocations).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// This holds the result of the lookup phase, so lookups and changes stay separate.
        /// </summary>
        private sealed class UpdateLocationsInfo
        {
            public IEnumerable<Part> PartsToDelete { get; set; }

            public IEnumerable<(ReportPart, Location)> PartsToUpdate { get; set; }
        }
    }
}
