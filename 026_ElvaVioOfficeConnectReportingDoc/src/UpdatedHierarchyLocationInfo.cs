/*
 * Holds hierarchy locations for one sheet, with optional report element types to leave out of
 * short descriptions, and refreshes them through the location manager. UpdateLocations sends all
 * location infos of a sheet to GetLocations in one call. It then returns either one merged entry
 * for that sheet or, if any entry of the sheet has exclude types, entries cut back to the original
 * sizes and types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class UpdatedHierarchyLocationInfo
    {
        public ICollection<Location> Locations { get; }

        /// <summary>
        /// Defines report elements excluded from short descriptions
        /// </summary>
        public IEnumerable<ReportElementType> ExcludeFromDescriptionTypes { get; }

        public Guid SheetId { get; }

        public bool HasExcludeTypes { get; }

        public UpdatedHierarchyLocationInfo(Guid sheetId, IEnumerable<Location> locations, IEnumerable<ReportElementType> excludeFromDescriptionTypes)
        {
            if (locations == null) {
                throw new ArgumentNullException(nameof(locations));
            }

            SheetId = sheetId;
            // The locations are copied into a new list. HasExcludeTypes is true only for a
            // non-null, non-empty type set, and a null set is accepted.
            Locations = new List<Location>(locations);
            ExcludeFromDescriptionTypes = excludeFromDescriptionTypes;
            HasExcludeTypes = excludeFromDescriptionTypes?.Any() == true;
        }

        internal static IEnumerable<UpdatedHierarchyLocationInfo> UpdateLocations(IEnumerable<UpdatedHierarchyLocationInfo> locationSets, ILocationManager locationManager)
        {
            if (locationSets == null)
            {
                throw new ArgumentNullException(nameof(locationSets));
            }

            if (locationManager == null)
            {
                throw new ArgumentNullException(nameof(locationManager));
            }

            var enumerable = Enumerable.Empty<UpdatedHierarchyLocationInfo>();
            foreach (var sheetLinkedLocations in locationSets.GroupBy(li => li.SheetId))
            {
                var locations = locationManager.GetLocations(
                    sheetLinkedLocations.SelectMany(f => f.Locations.Select(l => l.LocationInfo))).ToList();
                // Without exclude types, several entries for one sheet become a single entry with
                // null types.
                if (!sheetLinkedLocations.Any(sl => sl.HasExcludeTypes))
                {
                    enumerable = enumerable.Append(new UpdatedHierarchyLocationInfo(sheetLinkedLocations.Key, locations, null));
                    continue;
                }

                var typesCount = sheetLinkedLocations.Select(sl => (sl.Locations.Count, sl.ExcludeFromDescriptionTypes)).ToList();
                var updatedGroup = new List<UpdatedHierarchyLocationInfo>(typesCount.Count);
                var currentIndex = 0;
                // Slices follow input order: entries of 2 and 3 locations take results 0–1 and
                // 2–4. This relies on GetLocations returning one result per input, in that order;
                // fewer results make GetRange throw.
                for (int ti = 0; ti < typesCount.Count; ti++)
                {
                    var index = typesCount[ti].Count;
                    updatedGroup.Add(new UpdatedHierarchyLocationInfo(sheetLinkedLocations.Key,
                        locations.GetRange(currentIndex, index), typesCount[ti].ExcludeFromDescriptionTypes));
                    currentIndex += index;
                }

                enumerable = enumerable.Concat(updatedGroup);
            }

            return enumerable;
        }
    }
}
