/*
 * Fails with a message supplied by the caller when the hierarchy service reports that the
 * locations contain a hierarchy in the given report sheet definition.
 */
using System;
using System.Collections.Generic;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public class LocationsIntersectHierarchyRule : IBusinessRule
    {
        private readonly IEnumerable<Location> locations;
        private readonly ReportSheetDefinition sheetDefinition;
        private readonly IReportHierarchyService reportHierarchyService;
        private readonly string message;

        public LocationsIntersectHierarchyRule(IEnumerable<Location> locations, ReportSheetDefinition sheetDefinition, IReportHierarchyService reportHierarchyService, string message)
        {
            this.locations = Throw.IfNull(locations, nameof(locations));
            this.reportHierarchyService = reportHierarchyService ?? throw new ArgumentNullException(nameof(reportHierarchyService));
            this.message = message ?? throw new ArgumentNullException(nameof(message));
            // The sheet definition may be null; IsValid then passes without calling the service.
            this.sheetDefinition = sheetDefinition;
        }

        public RuleResult IsValid()
        {
            var valid = true;
            // Short-circuit order keeps the service from being called with a null definition or an
            // empty location list.
            if (sheetDefinition != null && !locations.IsNullOrEmpty() && this.reportHierarchyService.ContainsHierarchy(sheetDefinition, locations))
            {
                valid = false;
            }

            // A passing result carries string.Empty rather than null as its ErrorMessage.
            return new RuleResult
            {
                IsValid = valid,
                ErrorMessage = valid ? string.Empty : message
            };
        }
    }
}
