/*
 * Collapses a report part by removing its descendant parts from the sheet's report definition and
 * deleting their locations from the worksheet, as a reversible step. A static Execute does the
 * work against a sheet definition and a worksheet client, and can be called without an instance.
 * The instance Execute first records a definition snapshot and the sorted descendant locations,
 * then calls the static Execute and raises the document manager's sheet-changed event on success.
 * Revert reinserts the deleted rows or columns, recreates their locations, and then restores the
 * snapshot.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    public class CollapseReportPartAction : ReversibleAction
    {
        private readonly DocumentManager documentManager;
        private readonly Document document;
        private readonly Sheet sheet;
        private readonly IWorksheetClient worksheetClient;
        private readonly Location location;

        private readonly ILocationManager locationManager;
        private readonly string bookName;

        // The sheet's report definition and the locations of the collapsed parts as they were
        // before Execute, for Revert.
        private ReportDefinitionSnapshot snapshot;
        /// <summary>
        /// Descendant locations in sorted order. The first one is where Revert inserts, and the
        /// count is how many rows or columns it inserts.
        /// </summary>
        private List<Location> collapsedLocations = new List<Location>();

        public CollapseReportPartAction(DocumentManager documentManager, ILocationManager locationManager, Document document, string bookName, IWorksheetClient worksheetClient, Sheet sheet, Location location)
        {
            if (documentManager == null)
            {
                throw new ArgumentNullException("documentManager");
            }

            if (locationManager == null)
            {
                throw new ArgumentNullException("locationManager");
            }

            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.");
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException("worksheetClient");
            }

            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            this.documentManager = documentManager;
            this.locationManager = locationManager;
            this.document = document;
            this.bookName = bookName;
            this.worksheetClient = worksheetClient;
            this.sheet = sheet;
            this.location = location;
        }

        /// <summary>
        /// Overload that leaves the locations-changed notification off. The instance Execute uses
        /// it.
        /// </summary>
        internal static bool Execute(ILocationManager locationManager, string bookName, ReportSheetDefinition sheetDefinition, IWorksheetClient worksheetClient, Location location)
        {
            return Execute(locationManager, bookName, sheetDefinition, worksheetClient, location, false);
        }

        internal static bool Execute(ILocationManager locationManager, string bookName, ReportSheetDefinition sheetDefinition, IWorksheetClient worksheetClient, Location location, bool triggerLocationsChange)
        {
            if (locationManager == null)
            {
                throw new ArgumentNullException("locationManager");
            }

            if (sheetDefinition == null)
            {
                throw new ArgumentNullException("sheetDefinition");
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException("worksheetClient");
            }

            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            // Each descendant's location info is rebuilt with this workbook name and the worksheet
            // client's sheet id.
            IEnumerable<ReportPart> descendantParts = sheetDefinition.GetDescendantParts(location);
            List<ILocationInfo> locationInfos =
                descendantParts.Select(p => LocationHelper.GetLocationInfo(bookName, worksheetClient.GetSheetId(), p.Location.LocationInfo)).ToList<ILocationInfo>();
            // With no descendants, nothing is deleted. If the part at the location is the root of
            // a dynamic hierarchy, its hierarchy is still removed from the definition, but false
            // is returned either way.
            if (locationInfos.Count == 0)
            {
                ReportPartHierarchyInfo hierarchyInfo = sheetDefinition.GetHierarchyInfo(sheetDefinition.GetPart(location));

                if (hierarchyInfo.IsDynamicHierarchyRoot)
                {
                    sheetDefinition.RemoveHierarchy(location);
                }

                return false;
            }

            // Deletion happens only when the definition actually dropped the hierarchy. The infos
            // are first resolved to locations through the location manager, and their LocationInfo
            // values are passed to Delete.
            if (sheetDefinition.RemoveHierarchy(location))
            {
                worksheetClient.Delete(locationManager.GetLocations(locationInfos).Select(l => l.LocationInfo));
                if (triggerLocationsChange)
                {
                    // The first descendant's identity stands for the whole change. An empty list
                    // cannot reach this point because of the count check above.
                    locationManager.OnLocationsChanged(locationInfos[0].Identity, bookName, worksheetClient.SheetName);
                }

                return true;
            }

            return false;
        }

        protected override ActionResult ExecuteInternal()
        {
            ReportSheetDefinition reportSheetDefinition = this.sheet.GetDefinition<ReportSheetDefinition>();
            // The snapshot and the descendant list are taken before the static call, because that
            // call removes the hierarchy from the definition.
            this.snapshot = ReportDefinitionSnapshot.OfSheets(this.document, this.sheet);
            this.collapsedLocations = reportSheetDefinition.GetDescendantParts(this.location).Select(p => p.Location).OrderBy(l => l).ToList();
            // This returns Failed when there were no descendants or the hierarchy was not removed.
            // The sheet-changed event is raised only on success.
            bool succeeded = Execute(this.locationManager, this.bookName, reportSheetDefinition, this.worksheetClient, this.location);

            if (succeeded)
            {
                this.documentManager.OnSheetChanged(this, new SheetChangedEventArgs(this.sheet, this.document, false));
                return ActionResult.Success;
            }

            return ActionResult.Failed;

        }

        protected override ActionResult RevertInternal()
        {
            // The rows or columns that Execute deleted are inserted again at the first of them,
            // with their locations, before the hierarchy comes back.
            if (this.collapsedLocations.Count > 0)
            {
                // For example, collapsed locations sorted as rows 10, 11 and 12 give a single
                // insert of 3 starting at row 10, after which the three locations are created
                // again.
                this.worksheetClient.InsertRowsOrColumns(this.collapsedLocations[0].LocationInfo, this.collapsedLocations.Count, false);
                this.locationManager.CreateLocations(this.collapsedLocations.Select(l => l.LocationInfo));
            }

            // Restore runs after the rows or columns are back. snapshot is assigned in
            // ExecuteInternal before the collapse itself runs.
            this.snapshot.Restore(this.documentManager, this);
            return ActionResult.Success;
        }
    }
}
