using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Rule to check if the report sheet definition already has a locationInfo selection which intersects a target hierarchy
    /// </summary>
    public class LocationsIntersectHierarchyRule : IBusinessRule
    {
        private readonly IEnumerable<Location> locations;
        private readonly ReportSheetDefinition sheetDefinition;
        private readonly IReportHierarchyService reportHierarchyService;
        private readonly string message;

        /// <summary>
        /// Instantiates an instance of <see cref="LocationsIntersectHierarchyRule"/> class.
        /// </summary>
        /// <param name="locationInfos">The location corresponding to the new selection.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="sheetDefinition">The definition of the report sheet.</param>
        /// <param name="reportHierarchyService">The report location service.</param>
        /// <param name="message">The message</param>
        /// <exception cref="ArgumentNullException">locationInfos or locationManager or reportHierarchyService or message is null.</exception>
        public LocationsIntersectHierarchyRule(IEnumerable<ILocationInfo> locationInfos, ILocationManager locationManager, ReportSheetDefinition sheetDefinition, IReportHierarchyService reportHierarchyService, string message)
        {
            // An empty sequence throws ArgumentNullException too, not only null.
            if (locationInfos.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(locationInfos));
            }

            if (locationManager == null)
            {
                throw new ArgumentNullException(nameof(locationManager));
            }

            this.locations = locationManager.GetLocations(locationInfos);
            this.reportHierarchyService = reportHierarchyService ?? throw new ArgumentNullException(nameof(reportHierarchyService));
            this.message = message ?? throw new ArgumentNullException(nameof(message));

            // The sheet definition may be null; IsValid then reports valid.
            this.sheetDefinition = sheetDefinition;
        }

        /// <summary>
        /// Checks if the report sheet definition already has a locationInfo selection which intersects a target hierarchy
        /// </summary>
        public RuleResult IsValid()
        {
            bool isValid = true;

            // Fails only when the sheet definition exists, the resolved locations are not empty
            // and the hierarchy service reports a match.
            if (this.sheetDefinition != null && !this.locations.IsNullOrEmpty() && this.reportHierarchyService.ContainsHierarchy(this.sheetDefinition, locations))
            {
                isValid = false;
            }

            // A valid result carries string.Empty rather than null, unlike the other rules.
            return new RuleResult()
            {
                IsValid = isValid,
                ErrorMessage = isValid ? string.Empty : this.message
            };
        }
    }
}
