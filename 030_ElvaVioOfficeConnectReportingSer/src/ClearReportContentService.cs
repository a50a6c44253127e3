/*
 * Removes report definitions at selected locations and then clears the values they produced. Clear
 * finds the workbook's document, collects report groups and checks for hierarchies touching the
 * locations. If any are found, it asks the user to confirm breaking them, and cancelling stops the
 * operation. It then refreshes locations and calls PerformActions, which removes the parts on the
 * sheet of the first location. The content locations reported as removed are passed to
 * ClearContentHelper to wipe their cell values. Timing is logged around the work, with completion
 * in a finally block so early returns and exceptions still record it.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class ClearReportContentService
    {
        readonly ISpreadsheetApplicationClient applicationClient;
        readonly IWorkbookClient workbookClient;
        readonly DocumentManager documentManager;
        readonly IUpdateLocationsService updateLocationsService;

        public ClearReportContentService(ISpreadsheetApplicationClient applicationClient, IWorkbookClient workbookClient, DocumentManager documentManager, IUpdateLocationsService updateLocationsService)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.updateLocationsService = updateLocationsService ?? throw new ArgumentNullException(nameof(updateLocationsService));
        }

        /// <summary>
        /// A null list throws, while an empty list returns before timing starts.
        /// </summary>
        public void Clear(IEnumerable<ILocationInfo> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            if (!locations.Any())
            {
                return;
            }

            var workbookFullName = this.workbookClient.FullName;

            try
            {
                TimingEventSource.Log.EventStarted(EventType.RemoveDefinition, workbookFullName);

                // A workbook whose document is not registered, or is registered as null, is left
                // untouched.
                if (!this.documentManager.TryGet(this.workbookClient.GetDocumentId(), out var document) ||
                    document == null)
                {
                    return;
                }

                // Keyed by group id, so a group found through several locations is kept once, with
                // the last info winning.
                var reportGroupInfos = new Dictionary<Guid, ReportGroupInfo>();

                var locationIntersections = workbookClient.LocationManager.GetLocations(locations);

                bool breakGroupsAndHierarchies = false;
                if (document.HasReportGroups())
                {
                    var infos = ReportGroupInfo.GetReportGroupInfos(document, locationIntersections);
                    foreach (var info in infos)
                    {
                        if (info?.Group != null)
                        {
                            reportGroupInfos[info.Group.Id] = info;
                        }
                    }
                }

                // Only the sheet of the first location is looked up; every later step works on
                // that sheet.
                var sheet = document.GetSheet(locations.First().GetSheetInfo().SheetKey);
                var reportSheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();
                var hierarchyService = new ReportHierarchyService(this.documentManager, this.workbookClient.LocationManager, this.applicationClient.SettingsProvider);
                var containsHierarchy = hierarchyService.ContainsHierarchy(reportSheetDefinition, locationIntersections);
                var hasReportGroups = reportGroupInfos.Count > 0;

                // The user must confirm before groups or hierarchies are broken; cancelling
                // returns before any location update or removal.
                if (containsHierarchy || hasReportGroups)
                {
                    if (this.applicationClient.DialogClient.GetOkCancelInput(Strings.RemoveGroupsAndHierarchiesMessage))
                    {
                        breakGroupsAndHierarchies = true;
                    }
                    else
                    {
                        return;
                    }
                }

                // Locations are refreshed before the actions run, so intersections are computed
                // against current positions.
                this.updateLocationsService.Update(workbookFullName, false);

                this.PerformActions(sheet, locations, document, breakGroupsAndHierarchies, reportGroupInfos.Values);
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.RemoveDefinition, workbookFullName);
            }
        }
        /// <summary>
        /// Removes report parts that intersect the locations on the given sheet. When breaking is
        /// confirmed, it also removes hierarchies and groups, then clears the values of whatever
        /// content was removed.
        /// </summary>
        void PerformActions(Sheet sheet, IEnumerable<ILocationInfo> locations, Document document, bool breakGroupsAndHierarchies, IEnumerable<ReportGroupInfo> reportGroupInfos)
        {
            // The sheet found earlier may be null or lack a report definition. In either case
            // there is nothing to clear.
            var reportSheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();
            if (reportSheetDefinition == null)
            {
                return;
            }

            // Narrows the locations to those intersecting this sheet's report definition; nothing
            // is done if none intersect.
            var intersectingLocations = reportSheetDefinition.GetIntersectingLocations(locations, this.workbookClient.FullName, sheet.Id, false);

            if (intersectingLocations.IsNullOrEmpty())
            {
                return;
            }

            var intersections = this.workbookClient.LocationManager.GetLocations(intersectingLocations);

            // Created in both branches because RemovedContentLocations is read afterwards, whether
            // the action ran alone or inside the combined action.
            var removeContentAction = new RemoveReportPartsAction(this.documentManager, document, this.workbookClient.LocationManager, intersections);

            // Hierarchies are removed first, then the combined action removes content and groups
            // together.
            if (breakGroupsAndHierarchies)
            {
                var removeGroupsAction = new RemoveReportGroupsAction(this.documentManager, document, reportGroupInfos);

                var clearDesignElementsAction = new ClearDesignElementsAction(removeContentAction, removeGroupsAction);

                var removeHierarchiesAction = new RemoveHierarchyAction(this.documentManager, document, sheet, intersections);

                removeHierarchiesAction.Execute();

                clearDesignElementsAction.Execute();
            }
            else
            {
                removeContentAction.Execute();
            }

            // Values are cleared only when the removal reported locations, since the helper throws
            // on an empty list.
            if (!removeContentAction.RemovedContentLocations.IsNullOrEmpty())
            {
                ClearContentHelper.ClearContent(this.applicationClient, this.workbookClient, document, removeContentAction.RemovedContentLocations, this.documentManager);
            }
        }
    }
}
