/*
 * Requires all selected locations to share one location type as reported by
 * LocationHelper.GetCellType; a mix of types fails with the multiple-location-types message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Business rule to validate the selected locations in an apply scenario
    /// </summary>
    internal class LocationTypeValidationRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locationInfos;

        public LocationTypeValidationRule(IEnumerable<ILocationInfo> locations)
        {
            this.locationInfos = locations ?? throw new ArgumentNullException(nameof(locations));
        }

        public RuleResult IsValid()
        {
            bool isValid = true;

            var locationTypes = this.locationInfos.Select(LocationHelper.GetCellType);
            // Grouping by the type itself gives one group per distinct type; for example, two row
            // locations and one column location make two groups.
            IEnumerable<IGrouping<LocationType, LocationType>> locationGroup = locationTypes.GroupBy(x => x);

            // The rule fails when HasMoreThanOneItem reports more than one group; an empty
            // selection makes no groups.
            if (locationGroup.HasMoreThanOneItem())
            {
                isValid = false;
            }

            return new RuleResult() { IsValid = isValid, ErrorMessage = isValid ? null : Strings.ApplyErrorMultipleLocationTypesValidation };
        }
    }
}
