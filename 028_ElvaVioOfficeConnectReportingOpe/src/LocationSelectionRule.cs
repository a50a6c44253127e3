/*
 * Fails when no location is selected and passes for any non-empty selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal class LocationSelectionRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locationInfos;

        public LocationSelectionRule(IEnumerable<ILocationInfo> locations)
        {
            this.locationInfos = locations ?? throw new ArgumentNullException(nameof(locations));
        }

        public RuleResult IsValid()
        {
            var valid = false;

            // Any() needs only the first element, so the sequence is not enumerated in full.
            if (locationInfos.Any())
            {
                valid = true;
            }

          return new RuleResult { IsValid = valid, ErrorMessage = valid ? null : Strings.ApplyErrorInvalidLocationSelection };
        }
    }
}
