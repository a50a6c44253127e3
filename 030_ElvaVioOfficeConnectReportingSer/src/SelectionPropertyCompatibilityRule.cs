/*
 * Rejects adding a selection property when any selected location already holds a label part or a
 * part with suppression locations. Each location is resolved by the location manager, then to its
 * sheet, the sheet's report definition and the part stored there; a location where any link is
 * missing is skipped. The scan stops at the first conflict, and the kind of conflict chooses the
 * error message.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class SelectionPropertyCompatibilityRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly Document document;
        private readonly ILocationManager locationManager;
        
        public SelectionPropertyCompatibilityRule(ILocationManager locationManager, IEnumerable<ILocationInfo> locations, Document document)
        {
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            // May be null; then no location is checked and the rule passes.
            this.document = document;
        }

        public RuleResult IsValid()
        {
            bool isValid = true;
            // Records whether the first conflict was a label, so the message can be chosen after
            // the loop.
            bool labelUsedInApplyError = false;
            if (document != null)
            {
                foreach (var location in locationManager.GetLocations(locations))
                {
                    var locationInfo = location.LocationInfo;
                    SheetInfo sheetInfo = LocationHelper.GetSheetInfo(locationInfo);

                    if (sheetInfo == default(SheetInfo) || sheetInfo.SheetKey == Guid.Empty)
                    {
                        // Don't bother applying elements if we're not able to get the sheet information
                        continue;
                    }

                    var sheet = document.GetSheet(sheetInfo.SheetKey);

                    if (sheet == null)
                    {
                        continue;
                    }

                    var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

                    if (sheetDefinition == null)
                    {
                        continue;
                    }

                    // A location without a part has nothing to conflict with, so it is skipped.
                    var existingReportPart = sheetDefinition.GetPart(location);

                    if (existingReportPart == null)
                    {
                        continue;
                    }

                    // Labels are tested before suppressions, so a label part that also has
                    // suppression locations gets the label message.
                    if (existingReportPart.IsLabel)
                    {
                        isValid = false;
                        labelUsedInApplyError = true;
                        break;
                    }

                    // Any part with suppression locations fails with the suppression message, and
                    // the break leaves later locations unchecked.
                    if (!existingReportPart.Suppressions.SuppressionLocations.IsNullOrEmpty())
                    {
                        isValid = false;
                        labelUsedInApplyError = false;
                        break;
                    }
                }
            }

            // The message is picked even when the rule passes, but it is only attached to a
            // failing result.
            string errorMessage = labelUsedInApplyError ? Strings.ApplyErrorCantAddSelectionPropertyWithLabel : Strings.ApplyErrorCantAddSelectionPropertyWithLabelSuppresions;
            return new RuleResult() { IsValid = isValid, ErrorMessage = isValid ? null : errorMessage };
        }
    }
}
