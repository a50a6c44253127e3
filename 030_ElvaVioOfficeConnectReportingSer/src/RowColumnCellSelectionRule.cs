/*
 * Passes only when LocationHelper.IsRowColumnOrCell accepts every selected location; an empty
 * sequence passes because All is true when there are no items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Business rule for row and column selection
    /// </summary>
    internal class RowColumnCellSelectionRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locationInfos;
        
        public RowColumnCellSelectionRule(IEnumerable<ILocationInfo> locationInfos)
        {
            this.locationInfos = locationInfos ?? throw new ArgumentNullException(nameof(locationInfos));
        }

        public RuleResult IsValid()
        {
            bool isValid = false;
            if (this.locationInfos.All(LocationHelper.IsRowColumnOrCell))
            {
                isValid = true;
            }

            // No error message is set, so a failing result carries only IsValid false with
            // ErrorMessage left at its default.
            return new RuleResult()
            {
                IsValid = isValid
            };
        }
    }
}
