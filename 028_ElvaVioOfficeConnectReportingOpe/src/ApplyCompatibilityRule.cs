/*
 * Decides whether a selection of spreadsheet locations can take what is being applied, by
 * resolving each location to a report part on its report sheet. In element mode, a part that is a
 * label or has suppression locations blocks the apply. In the other mode, a part that is a
 * criteria part or has selection properties blocks it. The first blocking part ends the scan and
 * decides the message. Locations without a sheet key, sheet, report definition or part are
 * skipped, and a null document makes the rule pass.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal class ApplyCompatibilityRule : IBusinessRuleAsync, IBusinessRule
    {
        private readonly ILocationManagerAsync locationManager;
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly Document document;
        /// <summary>
        /// Chooses between the element checks and the criteria or selection-property checks, and
        /// with them the set of error strings that can be returned.
        /// </summary>
        private readonly bool elementsBeingApplied;

        public ApplyCompatibilityRule(ILocationManagerAsync locationManager, IEnumerable<ILocationInfo> locations, Document document, bool elementsBeingApplied)
        {
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.document = document;
            this.elementsBeingApplied = elementsBeingApplied;
        }

        public RuleResult IsValid()
        {
            // Blocks on the async check; the awaits inside use ConfigureAwait(false), so their
            // continuations do not need the caller's synchronization context.
            return IsValidAsync().GetAwaiter().GetResult();
        }

        public async Task<RuleResult> IsValidAsync()
        {
            var valid = true;
            var labelExists = false;

            if (document != null)
            {
                var locationDictionary = await locationManager.GetLocationsAsync(locations).ConfigureAwait(false);

                foreach (var location in locationDictionary)
                {
                    var locationInfo = location.LocationInfo;

                    var sheetInfo = LocationHelper.GetSheetInfo(locationInfo);

                    // A default SheetInfo or an empty sheet key means the location is not tied to
                    // a known sheet, so it cannot block the apply.
                    if (sheetInfo != default(SheetInfo) && sheetInfo.SheetKey != Guid.Empty)
                    {
                        var sheet = await document.GetSheetAsync(sheetInfo.SheetKey).ConfigureAwait(false);
                        if (sheet != null)
                        {
                            var definition = sheet.GetDefinition<ReportSheetDefinition>();

                            if (definition != null)
                            {
                                var reportPart = definition.GetPart(location);

                                if (reportPart != null)
                                {
                                    if (elementsBeingApplied)
                                    {
                                        if (reportPart.IsLabel)
                                        {
                                            valid = false;
                                            labelExists = true;
                                            break;
                                        }

                                        // A non-label part with no suppression locations is
                                        // acceptable, and continue moves on to the next location.
                                        if (reportPart.Suppressions.SuppressionLocations.IsNullOrEmpty())
                                        {
                                            continue;
                                        }

                                        valid = false;
                                        labelExists = false;
                                        break;
                                    }

                                    // Reached only when elementsBeingApplied is false, because the
                                    // branch above always ends in continue or break.
                                    if (reportPart.IsCriteria || reportPart.Suppressions.HasSelectionProperties)
                                    {
                                        valid = false;
                                        break;
                                    }
                                }
                            }
                        }
                    } 
                }
            }

            if (elementsBeingApplied)
            {
                // labelExists stays false when the loop stopped on a suppression, which selects
                // the suppression message; the message is only used when valid is false.
                var message = labelExists
                                  ? Strings.ApplyErrorCantAddElementWithLabel
                                  : Strings.ApplyErrorCantAddElementWithLabelSuppression;

                return new RuleResult
                {
                    IsValid = valid,
                    ErrorMessage = valid ? null : message
                };
            }

            return new RuleResult
            {
                IsValid = valid,
                ErrorMessage = valid ? null : Strings.ApplyErrorCantAddLabelWithElement
            };
        }
    }
}
