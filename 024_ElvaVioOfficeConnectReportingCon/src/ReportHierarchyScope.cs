using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Represents the scope of the affected locations when refreshing hierarchies.
    /// </summary>
    public class ReportHierarchyScope
    {
        /// <summary>
        /// Set semantics let the same root be added several times and still be reexpanded once.
        /// </summary>
        private readonly HashSet<ReportPart> hierarchyRoots = new HashSet<ReportPart>();
        /// <summary>
        /// Null until the first AddHierarchy; readers treat null as empty, so an unused scope
        /// allocates nothing.
        /// </summary>
        private HashSet<CellAddress> cellAddresses;
        /// <summary>
        /// Kept alongside the addresses so UpdateLocations can rebuild addresses after rows or
        /// columns move; it is null exactly when cellAddresses is null.
        /// </summary>
        private HashSet<Location> locations;

        /// <summary>
        /// Gets a collection of root nodes that will have their hierarchies reexpanded.
        /// </summary>
        public ICollection<ReportPart> HierarchyRoots
        {
            get
            {
                return hierarchyRoots;
            }
        }

        /// <summary>
        /// Gets a collection of cell addresses in which the hierarchy will be expanded.
        /// </summary>
        public IEnumerable<CellAddress> HierarchyLocations
        {
            get
            {
                return this.cellAddresses ?? Enumerable.Empty<CellAddress>();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the refresh was user-invoked.
        /// </summary>
        public bool IsUserInvokedDynamicExpansion { get; set; }

        /// <summary>
        /// Returns a value indicating whether the given location will have its hierarchy expanded.
        /// </summary>
        /// <param name="cellAddress">The location to check.</param>
        /// <returns>A value indicating whether the given location will have its hierarchy expanded.</returns>
        public bool IsHierarchyLocation(CellAddress cellAddress)
        {
            // False before any hierarchy is added, since cellAddresses is still null.
            return this.cellAddresses?.Contains(cellAddress) ?? false;
        }

        /// <summary>
        /// Adds a hierarchy to the refresh scope.
        /// </summary>
        /// <param name="rootPart">The root part.</param>
        /// <param name="descendantLocations">The "named" descendant locations. It can contain duplicates, but not null.</param>
        public void AddHierarchy(ReportPart rootPart, IEnumerable<Location> descendantLocations)
        {
            if (rootPart == null)
            {
                throw new ArgumentNullException(nameof(rootPart));
            }

            if (descendantLocations == null)
            {
                throw new ArgumentNullException(nameof(descendantLocations));
            }

            this.hierarchyRoots.Add(rootPart);

            if (this.cellAddresses == null)
            {
                // descendantLocations is enumerated twice here, so a lazily built sequence runs
                // twice; duplicates collapse in both sets.
                this.cellAddresses = new HashSet<CellAddress>(descendantLocations.Select(l => LocationHelper.GetCellAddress(l)));
                this.locations = new HashSet<Location>(descendantLocations);
            }
            else
            {
                // Union keeps addresses from earlier hierarchies; overlapping hierarchies share
                // cells without duplicates.
                this.cellAddresses.UnionWith(descendantLocations.Select(l => LocationHelper.GetCellAddress(l)));
                this.locations.UnionWith(descendantLocations);
            }
        }

        /// <summary>
        /// Requeries the new cell addresses to match the location objects in this scope.
        /// </summary>
        /// <example>
        /// This method never acts during pre-expansion since it only performs work for
        /// previously existing hierarchies.
        /// If no cells were inserted above/before any of the locations then this will be a quick
        /// no-op. Otherwise the new locations to the affected cells will be calculated.
        /// </example>
        /// <example>
        /// Any row/col inserted after/below all locations in this scope will not trigger
        /// work to be done.
        /// </example>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="locationCache">The location cache to use if present.</param>
        public void UpdateLocations(ILocationManager locationManager, ILocationCache locationCache)
        {
            if (locationManager == null)
            {
                throw new ArgumentNullException(nameof(locationManager));
            }

            if (this.locations == null)
            {
                // No previously existing hierarchy as this point, thus
                // this is the hierarchy pre-expand. At this point, no
                // elements have been inserted yet. This is a quick no-op.
                return;
            }

            var locationInfos = this.locations.Select(l => l.LocationInfo);
            // Locations are looked up again by their LocationInfo so positions shifted by inserted
            // cells are picked up; the cache is used only when given.
            this.locations = new HashSet<Location>(
                locationCache != null ?
                locationManager.GetLocations(locationInfos, locationCache) :
                locationManager.GetLocations(locationInfos));

            // Addresses are rebuilt from the refreshed locations so IsHierarchyLocation matches
            // the current layout.
            this.cellAddresses = new HashSet<CellAddress>(this.locations.Select(l => LocationHelper.GetCellAddress(l)));
        }
    }
}
