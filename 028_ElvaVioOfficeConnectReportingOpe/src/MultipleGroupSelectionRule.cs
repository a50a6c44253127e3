/*
 * Checks that a selection on a document with report groups lies entirely within one report group
 * or entirely outside groups. The report definition comes from the sheet of the first location,
 * and the scan stops early with a pass when that definition is missing or has no groups. Each
 * location is resolved through the location manager and its group is compared with the groups of
 * the earlier locations. The cache is cleared after the scan.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    internal class MultipleGroupSelectionRule : IBusinessRule, IBusinessRuleAsync
    {
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly Document document;
        private readonly ILocationManagerAsync locationManager;

        public MultipleGroupSelectionRule(
            ILocationManagerAsync locationManager,
            IEnumerable<ILocationInfo> locations,
            Document document)
        {
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.document = document;
        }

        public RuleResult IsValid()
        {
            // Blocks on the async check; its awaits use ConfigureAwait(false).
            return this.IsValidAsync().GetAwaiter().GetResult();
        }

        public async Task<RuleResult> IsValidAsync()
        {
            var valid = true;
            // A null document, or one without report groups, passes without resolving any
            // location.
            if (document?.HasReportGroups() == true)
            {
                var cache = this.locationManager.CreateCache();
                Guid? previousGroupId = null;
                var nongroupFound = false;
                ReportSheetDefinition reportDefinition = null;
                foreach (var locationInfo in this.locations)
                {
                    // Only the first location loads the definition; once set, it is reused for
                    // every later location.
                    if (reportDefinition == null)
                    {
                        // We should have the same report definition for items in the selection
                        reportDefinition = await this.GetReportDefinition(locationInfo).ConfigureAwait(false);

                        if (reportDefinition?.HasGroups != true)
                        {
                            // not pooling
                            break;
                        }
                    }

                    // The shared cache is passed only when the sheet is not very large.
                    var matchingItemCache = reportDefinition.IsVeryLargeSheet ? null : cache;
                    var location = await this.locationManager.GetLocationAsync(locationInfo, matchingItemCache)
                        .ConfigureAwait(false);
                    var currentGroup = reportDefinition.GetGroup(location);

                    // Example: locations in groups A, A and then outside any group fail here at
                    // the third; A followed by B also fails here.
                    if (previousGroupId != null)
                    {
                        if (currentGroup == null || previousGroupId.Value != currentGroup.Id)
                        {
                            valid = false;
                            break;
                        }
                    }

                    if (currentGroup == null)
                    {
                        nongroupFound = true;
                    }
                    else
                    {
                        // A grouped location after an ungrouped one fails. An all-ungrouped
                        // selection passes because previousGroupId never gets a value.
                        if (nongroupFound)
                        {
                            valid = false;
                            break;
                        }
                        previousGroupId = currentGroup.Id;
                    }
                }

                cache.Clear();
            }

            return new RuleResult
            {
                IsValid = valid,
                ErrorMessage = valid ? null : Strings.ApplyErrorMultipleGroupsOrInvalidCombinationSelected
            };
        }

        private async Task<ReportSheetDefinition> GetReportDefinition(ILocationInfo locationInfo)
        {
            var sheetInfo = LocationHelper.GetSheetInfo(locationInfo);

            // With no sheet key there is no sheet to read, so null is returned and the caller
            // passes the selection.
            if (sheetInfo == default(SheetInfo) || sheetInfo.SheetKey == Guid.Empty)
            {
                return null;
            }

            var sheet = await this.document.GetSheetAsync(sheetInfo.SheetKey).ConfigureAwait(false);

            return sheet?.GetDefinition<ReportSheetDefinition>();
        }

    }
}
