/*
 * Holds the outcome of editing a report group: the locations added, the locations removed, and
 * whether some sheets were left unchanged because of limitations. The sequences are kept without
 * null checks, so either may be null.
 */
using System.Collections.Generic;

using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class EditReportGroupResult
    {
        public EditReportGroupResult(IEnumerable<Location> locationsAdded,
            IEnumerable<Location> locationsRemoved, 
            bool sheetsNotUpdatedDueToLimitations)
        {
            LocationsAdded = locationsAdded;
            LocationsRemoved = locationsRemoved;
            SheetsNotUpdatedDueToLimitations = sheetsNotUpdatedDueToLimitations;
        }

        public IEnumerable<Location> LocationsAdded { get; }
        public IEnumerable<Location> LocationsRemoved { get; }
        public bool SheetsNotUpdatedDueToLimitations { get; }
    }
}
