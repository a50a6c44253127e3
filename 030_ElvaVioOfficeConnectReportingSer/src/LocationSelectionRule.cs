/*
 * Passes only when at least one location is selected; an empty sequence fails with the
 * invalid-selection message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Business rule to make sure locations are selected
    /// </summary>
    internal class LocationSelectionRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locationInfos;

        public LocationSelectionRule(IEnumerable<ILocationInfo> locations)
        {
            // A null sequence throws here, so IsValid always has a sequence to test.
            this.locationInfos = locations ?? throw new ArgumentNullException(nameof(locations));
        }

        public RuleResult IsValid()
        {
            bool isValid = false;
            // Any stops at the first item, so a lazy sequence is only enumerated that far here.
            if (locationInfos.Any())
            {
                isValid = true;
            }

            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyErrorInvalidLocationSelection
            };
        }
    }
}
