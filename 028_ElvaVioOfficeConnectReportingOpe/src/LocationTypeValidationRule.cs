/*
 * Fails when the selected locations mix location types, for example Cell-typed locations alongside
 * any other type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal class LocationTypeValidationRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locationInfos;

        public LocationTypeValidationRule(IEnumerable<ILocationInfo> locations)
        {
            this.locationInfos = locations ?? throw new ArgumentNullException(nameof(locations));
        }

        public RuleResult IsValid()
        {
            var valid = true;

            // Grouping by type yields one group per distinct type, so more than one group means
            // more than one type; how many locations share each type does not matter.
            var hasMultipleLocationTypes = locationInfos
                                        .Select(LocationHelper.GetCellType)
                                        .GroupBy(x => x)
                                        .HasMoreThanOneItem();

            if (hasMultipleLocationTypes)
            {
                valid = false;
            }

            return new RuleResult
            {
                IsValid = valid, 
                ErrorMessage = valid ? null : Strings.ApplyErrorMultipleLocationTypesValidation
            };
        }
    }
}
