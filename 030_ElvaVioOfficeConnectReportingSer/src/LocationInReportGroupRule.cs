/*
 * Business rule that blocks applying a report group on a location already inside an existing
 * report group on the same sheet. The first given location is resolved through the location
 * manager and looked up in that sheet's report definition, and finding a group fails the rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    internal class LocationInReportGroupRule : IBusinessRule
    {
        private readonly Document document;
        private readonly Guid sheetKey;
        private readonly IEnumerable<ILocationInfo> locationsInfo;
        private readonly ILocationManager locationManager;

        public LocationInReportGroupRule(ILocationManager locationManager, Document document, Guid sheetKey, IEnumerable<ILocationInfo> locationsInfo)
        {
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.locationsInfo = locationsInfo ?? throw new ArgumentNullException(nameof(locationsInfo));
            // Document may be null; IsValid then passes without looking anything up.
            this.document = document;
            this.sheetKey = sheetKey;
        }

        public RuleResult IsValid()
        {
            // Only the first location is checked. An empty sequence throws instead of returning a
            // failed result, even when the document is null.
            ILocationInfo locationInfo = this.locationsInfo.FirstOrDefault() ?? throw new InvalidOperationException("This business rule can't be invoked with no locations.");
            string errorMessage = string.Empty;

            if (this.document == null)
            {
                return new RuleResult { IsValid = true, ErrorMessage = errorMessage };
            }

            ReportSheetDefinition reportSheetDefinition = this.document.GetReportSheetDefinition(this.sheetKey);
            Location activeLocation = locationManager.GetLocation(locationInfo);
            // A sheet without a report definition yields no group, so the rule passes.
            ReportGroup reportGroup = reportSheetDefinition?.GetGroup(activeLocation);

            if (reportGroup != null)
            {
                errorMessage = Strings.ApplyErrorCannotApplyGroupToExistingGroupLocation;
            }

            return new RuleResult { IsValid = errorMessage.IsNullOrEmpty(), ErrorMessage = errorMessage };
        }
    }
}
