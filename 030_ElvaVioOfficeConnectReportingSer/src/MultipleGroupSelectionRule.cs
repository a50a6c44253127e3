using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Business rule to make sure that elements are not selected from the same group or multiple groups
    /// </summary>
    internal class MultipleGroupSelectionRule : IBusinessRule
    {
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly Document document;
        private readonly ILocationManager locationManager;

        public MultipleGroupSelectionRule(ILocationManager locationManager, IEnumerable<ILocationInfo> locations, Document document)
        {
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.document = document;
        }

        public RuleResult IsValid()
        {
            bool isValid = true;

            // Without a document or report groups the rule passes without walking locations.
            if (document?.HasReportGroups() == true)
            {
                var locationCache = locationManager.CreateCache();
                Guid? groupId = null;
                bool emptyGroupFound = false;
                ReportSheetDefinition sheetDefinition = null;
                foreach (var locationInfo in locations)
                {
                    // most cases will only have a single Sheet or three sheets anyway since there are 3 report sheet types, but worst case is to do work like this for each location
                    if (sheetDefinition == null)
                    {
                        // this is the first location (or possibly some of the early ones), sheet defintion hasn't been set yet
                        sheetDefinition = GetSheetDefinition(locationInfo);
                        // The first resolved definition is reused for every later location, so all
                        // locations are read against that sheet. A missing or groupless definition
                        // ends the walk and the result stays valid.
                        if (sheetDefinition?.HasGroups != true)
                        {
                            // if there's either no sheet definition for this sheet, or this sheet has no groups, there is no case in which we would return true here, so stop walking the list of locations
                            break;
                        }
                    }

                    // Very large sheets resolve locations without the shared cache.
                    var cache = sheetDefinition.IsVeryLargeSheet ? null : locationCache;
                    var location = locationManager.GetLocation(locationInfo, cache);
                    var reportGroup = sheetDefinition.GetGroup(location);
                    if (groupId.HasValue)
                    {
                        // Once a group is seen, every later location must be in that same group.
                        if (reportGroup == null || (groupId.Value != reportGroup.Id))
                        {
                            isValid = false;
                            break;
                        }
                    }

                    if (reportGroup == null)
                    {
                        emptyGroupFound = true;
                    }
                    else
                    {
                        // A grouped location after an ungrouped one also fails, so group locations
                        // may not follow ones outside any group.
                        if (emptyGroupFound)
                        {
                            isValid = false;
                            break;
                        }

                        groupId = reportGroup.Id;
                    }
                }

                // The cache is cleared even when the loop breaks early.
                locationCache.Clear();
            }

            return new RuleResult() { IsValid = isValid, ErrorMessage = isValid ? null : Strings.ApplyErrorMultipleGroupsOrInvalidCombinationSelected };

            // local function
            ReportSheetDefinition GetSheetDefinition(ILocationInfo locationInfo)
            {
                SheetInfo sheetInfo = LocationHelper.GetSheetInfo(locationInfo);
                if (sheetInfo == default(SheetInfo) || sheetInfo.SheetKey == Guid.Empty)
                {
                    // Don't bother applying elements if we're not able to get the sheet information
                    return null;
                }

                var sheet = document.GetSheet(sheetInfo.SheetKey);

                return sheet?.GetDefinition<ReportSheetDefinition>();
            }
        }
    }
}
