using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// A type that represents the set of locations added or removed from a document sheet during an edit report group operation.
    /// </summary>
    public class EditReportGroupResult
    {
        /// <summary>
        /// Locations added during the edit operation.
        /// </summary>
        public IEnumerable<Location> LocationsAdded
        {
            get;
        }

        /// <summary>
        /// Locations removed during the edit operation.
        /// </summary>
        public IEnumerable<Location> LocationsRemoved
        {
            get;
        }

        /// <summary>
        /// Did we exceed the worksheet limits when updating row/column values?
        /// </summary>
        public bool SheetsNotUpdatedDueToLimitations
        {
            get;
        }


        /// <summary>
        /// Creates a new instance of the <see cref="EditReportGroupResult"/> class.
        /// </summary>
        /// <param name="locationsAdded">The locations that were added to a sheet in the edit operation.</param>
        /// <param name="locationsRemoved">The locations that were removed from a sheet in the edit operation</param>
        /// <param name="sheetsNotUpdatedDueToLimitations">Whether the update failed due to excel element limits.</param>
        public EditReportGroupResult(IEnumerable<Location> locationsAdded, IEnumerable<Location> locationsRemoved, bool sheetsNotUpdatedDueToLimitations)
        {
            // The collections are stored by reference as given. Null is not rejected, so callers
            // should not assume either list is non-null.
            LocationsAdded = locationsAdded;
            LocationsRemoved = locationsRemoved;
            SheetsNotUpdatedDueToLimitations = sheetsNotUpdatedDueToLimitations;
        }
    }
}
