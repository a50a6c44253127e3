/*
 * Checks the report parts already stored at the selected locations and rejects the apply when they
 * conflict with what is being applied. Each location is resolved by the location manager, then
 * through its sheet key to the sheet, the sheet's report definition and the part at that location;
 * a location where any of these links is missing is skipped. The scan stops at the first conflict.
 * The elementsBeingApplied flag chooses both the test run on each part and the error message
 * returned.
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
    /// <summary>
    /// Rule to make sure applied elements are acceptable
    /// there is enough of them selected to accommodate what is already here
    /// and they are properly contiguous and in a valid order.
    /// </summary>
    internal class ApplyCompatibilityRule : IBusinessRule
    {
        private readonly ILocationManager locationManager;
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly Document document;
        /// <summary>
        /// Chooses which test runs on each existing part and which messages a failing result can
        /// carry.
        /// </summary>
        private readonly bool elementsBeingApplied;

        public ApplyCompatibilityRule(ILocationManager locationManager, IEnumerable<ILocationInfo> locations, Document document, bool elementsBeingApplied)
        {
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            // May be null; a null document skips the whole scan, so the rule then passes.
            this.document = document;
            this.elementsBeingApplied = elementsBeingApplied;
        }

        public RuleResult IsValid()
        {
            bool isValid = true;
            // Only read when elementsBeingApplied is true, where it picks between the label
            // message and the suppression message.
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

                    // A location with no existing part has nothing to conflict with, so it is
                    // skipped.
                    var existingReportPart = sheetDefinition.GetPart(location);

                    if (existingReportPart == null)
                    {
                        continue;
                    }

                    if (elementsBeingApplied)
                    {
                        // A label part fails at once with the label message, and the break leaves
                        // later locations unchecked.
                        if (existingReportPart.IsLabel)
                        {
                            isValid = false;
                            labelUsedInApplyError = true;
                            break;
                        }

                        // A non-label part passes only while it has no suppression locations;
                        // otherwise it fails with the suppression message.
                        if (existingReportPart.Suppressions.SuppressionLocations.IsNullOrEmpty())
                        {
                            continue;
                        }

                        isValid = false;
                        labelUsedInApplyError = false;
                        break;
                    }

                    // Reached only when elementsBeingApplied is false: a criteria part, or a part
                    // whose suppressions have selection properties, fails, and any other part
                    // passes.
                    if (existingReportPart.IsCriteria || existingReportPart.Suppressions.HasSelectionProperties)
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            if (elementsBeingApplied)
            {
                // For example, a label found at the second of three locations leaves isValid false
                // and the flag true, so the label message is returned; a part with suppression
                // locations leaves the flag false and gives the suppression message.
                string errorMessage = labelUsedInApplyError ? Strings.ApplyErrorCantAddElementWithLabel : Strings.ApplyErrorCantAddElementWithLabelSuppression;
                return new RuleResult() { IsValid = isValid, ErrorMessage = isValid ? null : errorMessage };
            }
            else
            {
                // The flag is ignored on this path, so every failure carries the same message.
                return new RuleResult() { IsValid = isValid, ErrorMessage = isValid ? null : Strings.ApplyErrorCantAddLabelWithElement };
            }
        }
    }
}
