/*
 * Passes when every selected location is a row, column or cell according to
 * LocationHelper.IsRowColumnOrCell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal class RowColumnCellSelectionRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locationInfos;

        public RowColumnCellSelectionRule( IEnumerable<ILocationInfo> locationInfos)
        {
            this.locationInfos = locationInfos ?? throw new ArgumentNullException(nameof(locationInfos));
        }

        public RuleResult IsValid()
        {
            var valid = false;

            // All returns true for an empty sequence, so an empty selection passes.
            if (locationInfos.All(LocationHelper.IsRowColumnOrCell))
            {
                valid = true;
            }

            // No error message is set, so a failing result carries a null ErrorMessage.
            return new RuleResult { IsValid = valid};
        }
    }
}
