/*
 * Detects whether the selection or the sheet changed between the start of an apply and now, by
 * comparing the starting values with the current ones.
 */
using System.Collections.Generic;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public class LocationSelectionChangedRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> currentlocations;
        private readonly IEnumerable<ILocationInfo> startingLocations;
        private readonly string sheetIdentifier;
        private readonly string startingSheetIdentifier;

        public LocationSelectionChangedRule(IEnumerable<ILocationInfo> currentlocations, IEnumerable<ILocationInfo> startingLocations, string sheetIdentifier, string startingSheetIdentifier)
        {
            // All four arguments go through Throw.IfNullOrEmpty, and the returned values are
            // stored.
            this.currentlocations = Throw.IfNullOrEmpty(currentlocations, nameof(currentlocations));
            this.startingLocations = Throw.IfNullOrEmpty(startingLocations, nameof(startingLocations));
            this.sheetIdentifier = Throw.IfNullOrEmpty(sheetIdentifier, nameof(sheetIdentifier));
            this.startingSheetIdentifier = Throw.IfNullOrEmpty(startingSheetIdentifier, nameof(startingSheetIdentifier));
        }

        public RuleResult IsValid()
        {
            // The location collections, compared with LocationInfoCollectionComparer, and the
            // sheet identifiers, compared with ordinal case-sensitive string equality, must both
            // match. A difference in either one fails with ApplyLocationChanged.
            var valid = LocationInfoCollectionComparer.Instance.Equals(currentlocations, startingLocations) && sheetIdentifier == startingSheetIdentifier;

            return new RuleResult { IsValid = valid, ErrorMessage = valid ? null : Strings.ApplyLocationChanged };
        }
    }
}
