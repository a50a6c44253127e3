using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Handles updating locations.
    /// </summary>
    public class UpdateLocationsService : IUpdateLocationsService
    {
        private readonly ILocationManager locationManager;
        private readonly DocumentManager documentManager;
        private readonly Document document;
        private readonly bool suppressDocumentManagerEvents;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateLocationsService "/> class.
        /// </summary>
        /// <param name="locationManager">The <see cref="ILocationManager" />.</param>
        /// <param name="documentManager">The <see cref="DocumentManager" />.</param>
        /// <param name="document">The <see cref="Document" />.</param>
        /// <exception cref="ArgumentNullException">
        /// locationManager is null or documentManager is null or document is null.
        /// </exception>
        public UpdateLocationsService(ILocationManager locationManager, DocumentManager documentManager, Document document)
        {
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateLocationsService "/> class.
        /// </summary>
        /// <param name="locationManager">The <see cref="ILocationManager" />.</param>
        /// <param name="documentManager">The <see cref="DocumentManager" />.</param>
        /// <param name="document">The <see cref="Document" />.</param>
        /// <param name="suppressDocumentManagerEvents">Determines if <see cref="DocumentManager" /> events should be suppressed.</param>
        /// <exception cref="ArgumentNullException">
        /// locationManager is null or documentManager is null or document is null.
        /// </exception>
        public UpdateLocationsService(ILocationManager locationManager, DocumentManager documentManager, Document document, bool suppressDocumentManagerEvents)
            : this(locationManager, documentManager, document)
        {
            this.suppressDocumentManagerEvents = suppressDocumentManagerEvents;
        }

        /// <summary>
        /// Updates the specified book name.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="deletePartsWithoutLocation">if set to <c>true</c> [delete parts without location].</param>
        public void Update(string bookName, bool deletePartsWithoutLocation)
        {
            LocationCacheCollection locationCaches = UpdateAndGetLocationCaches(bookName, deletePartsWithoutLocation);
            // The caches are only used during the update, so they are cleared right away.
            locationCaches?.Clear();
        }

        /// <inheritdoc />
        public void Update(string bookName, Sheet sheet, bool deletePartsWithoutLocation)
        {
            ILocationCache locationCache = UpdateAndGetLocationCache(bookName, sheet, deletePartsWithoutLocation);
            locationCache?.Clear();
        }

        /// <summary>
        /// Updates and gets location caches.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="deletePartsWithoutLocation">if set to <c>true</c> [delete parts without location].</param>
        /// <returns>
        /// A <see cref="LocationCacheCollection"/>.
        /// </returns>
        public LocationCacheCollection UpdateAndGetLocationCaches(string bookName, bool deletePartsWithoutLocation)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            var locationCaches = new LocationCacheCollection();
            foreach (var sheet in document.Sheets)
            {
                if (sheet.GetDefinition<ReportSheetDefinition>() == null)
                {
                    continue;
                }

                var locationCache = UpdateAndGetLocationCache(bookName, sheet, deletePartsWithoutLocation);
                locationCaches.AddCache(sheet.Id, locationCache);
            }

            return locationCaches;
        }

        /// <summary>
        /// Updates and gets location cache.
        /// </summary>
        /// <param name="bookName">The book name.</param>
        /// <param name="sheet">The sheet.</param>
        /// <param name="deletePartsWithoutLocation">if set to <c>true</c> [delete parts without location].</param>
        /// <returns>
        /// A <see cref="ILocationCache"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">sheet</exception>
        /// <exception cref="System.ArgumentException">Value can't be null or empty. - bookName</exception>
        /// <exception cref="InvalidOperationException">No report sheet definition found in the given sheet.</exception>
        public ILocationCache UpdateAndGetLocationCache(string bookName, Sheet sheet, bool deletePartsWithoutLocation)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            // A single cache serves every lookup for this sheet, covering both parts and their
            // suppressions, and is returned to the caller.
            var locationCache = locationManager.CreateCache();
            try
            {
                TimingEventSource.Log.EventStarted(EventType.UpdateLocations, sheet.Id.ToString());
                var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                if (sheetDefinition == null)
                {
                    throw new InvalidOperationException("No report sheet definition found in the given sheet.");
                }

                // This call already rewrites suppression locations as a side effect, before any
                // part locations are assigned below.
                var updateLocationsInfo = this.GetUpdateLocationInfo(bookName, sheet, sheetDefinition, deletePartsWithoutLocation, locationCache);
                var changesMade = false;
                foreach (var (part, newLocation) in updateLocationsInfo.PartsToUpdate)
                {
                    part.Location = newLocation;
                    changesMade = true;
                }

                if (deletePartsWithoutLocation)
                {
                    foreach (var part in updateLocationsInfo.PartsToDelete)
                    {
                        // A part's location is the key for removal, so removal relies on the old
                        // location still identifying it. Parts being deleted have no refreshed
                        // address and are never in the update list.
                        if (sheetDefinition.RemovePart(part.Location))
                        {
                            changesMade = true;
                        }
                    }

                    // This list is always empty as built in GetUpdateLocationInfo, so the call
                    // below does not run.
                    if (!updateLocationsInfo.LocatonsToDelete.IsNullOrEmpty())
                    {
                        locationManager.RemoveLocations(updateLocationsInfo.LocatonsToDelete);
                    }
                }

                // Hierarchies are checked against the new locations of the moved parts, so this
                // must come after the assignments above.
                var invalidHierarchies = ValidateHierarchiesHelper.GetInvalidHierarchies(sheetDefinition, updateLocationsInfo.PartsToUpdate.Select(t => t.part.Location));
                if (invalidHierarchies.Any())
                {
                    RemoveHierarchyAction.Execute(sheet, invalidHierarchies);
                }

                // Moves and deletions trigger one sheet-changed event. Hierarchy removal and
                // suppression changes alone do not set changesMade.
                if (!this.suppressDocumentManagerEvents && changesMade)
                {
                    this.documentManager.OnSheetChanged(this, new SheetChangedEventArgs(sheet, this.document, false));
                }
            }
            finally
            {
                // Runs even when a definition is missing or an update throws, so each started
                // timing event is always completed.
                TimingEventSource.Log.EventCompleted(EventType.UpdateLocations, sheet.Id.ToString());
            }

            return locationCache;
        }

        private UpdateLocationsInfo GetUpdateLocationInfo(string bookName,
          Sheet sheet,
          ReportSheetDefinition sheetDefinition,
          bool deletePartsWithoutLocation,
          ILocationCache locationCache)
        {
            var partsToDeleteList = new List<Part>();
            var locationsToDelete = new List<Location>();
            var partsToUpdateList = new List<(ReportPart part, Location newLocation)>();
            foreach (var sheetPart in sheetDefinition.GetParts())
            {
                var definedAddress = sheetPart.Location.GetCellAddress();
                var refreshedLocation = locationManager.GetLocation(LocationHelper.GetLocationInfo(bookName, sheet.Id, sheetPart.Location.LocationInfo), locationCache);
                var refreshedAddress = refreshedLocation.GetCellAddress();
                // A part is deleted only if it once had a cell and the refreshed lookup finds
                // none. A part that never had an address is left in place.
                if (deletePartsWithoutLocation && (definedAddress != CellAddress.Empty) && (refreshedAddress == CellAddress.Empty))
                {
                    partsToDeleteList.Add(sheetPart);
                }

                // A part is updated only when it still resolves to a cell and that cell differs
                // from the stored one, for example after a row is inserted above it.
                if ((refreshedAddress != CellAddress.Empty) && (definedAddress != refreshedAddress))
                {
                    partsToUpdateList.Add((sheetPart, refreshedLocation));
                }

                if (sheetPart.Suppressions.SuppressionLocations.Count > 0)
                {
                    UpdateLocationsInSuppressions(bookName, sheet.Id, sheetPart.Suppressions, locationCache);
                }
            }

            var updateLocationsInfo = new UpdateLocationsInfo()
            {
                LocatonsToDelete = locationsToDelete,
                PartsToDelete = partsToDeleteList,
                PartsToUpdate = partsToUpdateList
            };

            return updateLocationsInfo;
        }

        // Remove locations that no longer are located at their defined location.
        // Update the position of locations that are still valid but may have been moved
        // due to columns / rows being inserted or deleted.
        private void UpdateLocationsInSuppressions(string bookName, Guid sheetKey, PartSuppressions suppressions, ILocationCache locationCache)
        {
            var locationsToDelete = new List<Location>();
            var locationsToKeep = new List<Location>();

            bool dirty = false;
            foreach (var suppressedLocation in suppressions.SuppressionLocations)
            {
                var definedAddress = suppressedLocation.GetCellAddress();
                var refreshedLocation = locationManager.GetLocation(LocationHelper.GetLocationInfo(bookName, sheetKey, suppressedLocation.LocationInfo), locationCache);
                var refreshedAddress = refreshedLocation.GetCellAddress();
                // A marker that lost its cell is dropped from the list and its location is
                // released. A new location object is built for the removal request.
                if ((definedAddress != CellAddress.Empty) && (refreshedAddress == CellAddress.Empty))
                {
                    locationsToDelete.Add(CreateLocation(suppressedLocation));
                    dirty = true;
                }
                else if (refreshedAddress != CellAddress.Empty)
                {
                    // Any resolvable marker is replaced by its refreshed location and marks the
                    // list dirty, even when the address did not change.
                    locationsToKeep.Add(refreshedLocation);
                    dirty = true;
                }
                else
                {
                    // A marker with no address before or after is kept as it is.
                    locationsToKeep.Add(suppressedLocation);
                }
            }

            // The suppressed locations have changed, so we need to update the list.
            if (dirty)
            {
                // The list is rebuilt in full so kept markers keep their original order.
                suppressions.ClearSuppressionLocations();
                suppressions.AddSuppressionLocations(locationsToKeep);
            }

            if (locationsToDelete.Count > 0)
            {
                locationManager.RemoveLocations(locationsToDelete);
            }

            Location CreateLocation(Location location) => this.locationManager.CreateLocation(LocationHelper.GetLocationInfo(bookName, sheetKey, location.LocationInfo), false);
        }

        private class UpdateLocationsInfo
        {
            /// <summary>
            /// The property name is spelled as used by its callers, so renaming it means updating
            /// them as well.
            /// </summary>
            public IEnumerable<Location> LocatonsToDelete { get; set; }

            public IEnumerable<Part> PartsToDelete { get; set; }

            public IEnumerable<(ReportPart part, Location newLocation)> PartsToUpdate { get; set; }
        }
    }
}
