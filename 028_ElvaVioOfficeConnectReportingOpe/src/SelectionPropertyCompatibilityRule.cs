/*
 * Decides whether selection properties can be added to the selected locations by resolving each
 * one, synchronously, to a report part on its report sheet. A part that is a label or has
 * suppression locations blocks the add. The first such part stops the scan and chooses between the
 * label and suppression messages. Locations without a sheet key, sheet, report definition or part
 * are skipped, and a null document makes the rule pass.
 */
using System;
using System.Collections.Generic;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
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
            // Unlike the other two arguments, the document may be null.
            this.document = document;
        }

        public RuleResult IsValid()
        {
            var valid = true;
            var isLabel = false;

            if (document != null)
            {
                var locationInfo = this.locationManager.GetLocations(this.locations);
                foreach (var location in locationInfo)
                {
                    var locInfo = location.LocationInfo;

                    var sheetInfo = LocationHelper.GetSheetInfo(locInfo);

                    // A default SheetInfo or an empty sheet key leaves the location unchecked.
                    if (sheetInfo != default(SheetInfo) && sheetInfo.SheetKey != Guid.Empty)
                    {
                        var sheet = document.GetSheet(sheetInfo.SheetKey);
                        if (sheet != null)
                        {
                            var definition = sheet.GetDefinition<ReportSheetDefinition>();

                            if (definition != null)
                            {
                                var reportPart = definition.GetPart(location);

                                if (reportPart != null)
                                {
                                    if (reportPart.IsLabel)
                                    {
                                        valid = false;
                                        isLabel = true;
                                        break;
                                    }

                                    // Checked only after the label test, so a part that is both a
                                    // label and suppressed reports the label message.
                                    if (!reportPart.Suppressions.SuppressionLocations.IsNullOrEmpty())
                                    {
                                        valid = false;
                                        isLabel = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The message is picked even on success but is used only when valid is false. There,
            // isLabel false means a suppression was found.
            var errorMessage = isLabel
                                   ? Strings.ApplyErrorCantAddSelectionPropertyWithLabel
                                   : Strings.ApplyErrorCantAddSelectionPropertyWithLabelSuppresions;
            return new RuleResult
            {
                IsValid = valid,
                ErrorMessage = valid ? null : errorMessage
            };
        }
    }
}
