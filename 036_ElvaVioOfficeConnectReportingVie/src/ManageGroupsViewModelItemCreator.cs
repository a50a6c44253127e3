/*
 * Builds the list item that a group-management view shows for one report group: its sheet, the
 * name of its first primary entity, and the spreadsheet locations where its parts begin and end.
 * The constructor fixes the workbook name and the two collaborators. Create only reads them, so
 * one creator can build items for every group of the same workbook.
 */
using System;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class ManageGroupsViewModelItemCreator : IManageGroupsViewModelItemCreator
    {
        private readonly IReportElementResultProvider reportElementResultProvider;
        private readonly ILocationManager locationManager;
        private readonly string workbookName;

        public ManageGroupsViewModelItemCreator(IReportElementResultProvider reportElementResultProvider, string workbookName, ILocationManager locationManager)
        {
            if (string.IsNullOrEmpty(workbookName))
            {
                throw new ArgumentException("Workbook name cannot be null or empty.", nameof(workbookName));
            }

            this.reportElementResultProvider = reportElementResultProvider ?? throw new ArgumentNullException(nameof(reportElementResultProvider));
            this.workbookName = workbookName;
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
        }

        /// <summary>
        /// The sheet name and index are copied onto the item as given and are not checked against
        /// the group's own sheet; only a null name is rejected.
        /// </summary>
        public ManageGroupsViewModelItem Create(ReportGroupInfo reportGroupInfo, string sheetName, int sheetIndex)
        {
            if (reportGroupInfo == null)
            {
                throw new ArgumentNullException(nameof(reportGroupInfo));
            }

            if (sheetName == null)
            {
                throw new ArgumentNullException(nameof(sheetName));
            }

            var groupViewModelItem = new ManageGroupsViewModelItem(reportGroupInfo)
            {
                SheetIndex = sheetIndex,
                SheetName = sheetName,
            };

            var group = reportGroupInfo.Group;
            // Only the first primary entity is named. If the group has none, or the provider
            // returns no node for it, the item shows the unknown-element text.
            var entityIdentity = group.PrimaryEntityIdentities.FirstOrDefault();
            if (entityIdentity != null)
            {
                groupViewModelItem.PrimaryEntityName = reportElementResultProvider.GetNode(entityIdentity)?.Value.Name ?? CommonStrings.UnknownElementName;
            }
            else
            {
                groupViewModelItem.PrimaryEntityName = CommonStrings.UnknownElementName;
            }

            // A group without parts gets no locations assigned, so FirstLocation and LastLocation
            // keep the item's defaults.
            if (group.Parts.Any())
            {
                var sheetInfo =
                    new SheetInfo(reportGroupInfo.Sheet.Id);
                // Sorting uses the locations' own ordering, so first and last are the lowest and
                // highest locations, not the parts' list order; a single part yields the same
                // location for both.
                var orderedPartLocations =
                    group.Parts.Select(x => x.Location).Select(x => x).OrderBy(x => x).ToList();
                var firstPartLocation = orderedPartLocations.First();
                var lastPartLocation = orderedPartLocations.Last();

                // Locations are tied to the sheet id from the group info, not to the sheetName or
                // sheetIndex arguments.
                var firstLocationInfo = LocationHelper.GetLocationInfo(workbookName, sheetInfo, firstPartLocation.LocationInfo);
                var lastLocationInfo = LocationHelper.GetLocationInfo(workbookName, sheetInfo, lastPartLocation.LocationInfo);

                var firstLocation = locationManager.CreateLocation(firstLocationInfo, false);
                var lastLocation = locationManager.CreateLocation(lastLocationInfo, false);

                groupViewModelItem.FirstLocation = firstLocation;
                groupViewModelItem.LastLocation = lastLocation;
            }

            return groupViewModelItem;
        }
    }
}
