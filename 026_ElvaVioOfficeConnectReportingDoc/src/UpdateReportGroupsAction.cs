/*
 * Keeps report groups on a workbook's sheets in step with the current children of each group's
 * parent report element. ExecuteInternal splits the in-scope groups by sheet id and enables
 * reporting-sheet caching for those sheets. For each unprotected sheet it runs the base
 * UpdateGroups and then SortGroups, and it flags the sheet definition and records the sheet as
 * updated when either reports a change. UpdateGroup removes, resizes or re-lays out a single
 * group. SortGroups batches out-of-order groups into one SortPartsAction. Per-sheet elapsed times
 * and sheets skipped for size limits are exposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class UpdateReportGroupsAction : ReportGroupsAction
    {
        /// <summary>
        /// Groups may span several sheets, and this sequence is enumerated several times (Any,
        /// Select, GroupBy).
        /// </summary>
        readonly IEnumerable<ReportGroupInfo> reportGroups;
        /// <summary>
        /// A set, so a sheet is recorded once even when several of its groups exceed the sheet
        /// limits.
        /// </summary>
        readonly HashSet<Sheet> sheetsNotUpdatedDueToLimits = new HashSet<Sheet>();
        /// <summary>
        /// One entry per processed sheet, holding the sheet id and elapsed milliseconds in
        /// processing order. Sheets skipped as protected or without a client get no entry.
        /// </summary>
        private readonly List<KeyValuePair<Guid, long>> updateGroupActionTimes = new List<KeyValuePair<Guid, long>>();


        public UpdateReportGroupsAction(Document document, ISpreadsheetApplicationClient applicationClient, IWorkbookClient workbookClient, DataInstance dataInstance, IReportElementResultProvider elementResultProvider, IEnumerable<ReportGroupInfo> groupsInScope)
            : base(document, applicationClient, workbookClient, dataInstance, elementResultProvider)
        {
            this.reportGroups = groupsInScope ?? throw new ArgumentNullException(nameof(groupsInScope));
        }

        public IEnumerable<Sheet> SheetsNotUpdatedDueToLimitations => sheetsNotUpdatedDueToLimits;

        /// <summary>
        /// Wrapped read-only so callers cannot add timings.
        /// </summary>
        public IEnumerable<KeyValuePair<Guid, long>> UpdateGroupActionTimes =>  updateGroupActionTimes.AsReadOnly();

        protected override ActionResult ExecuteInternal()
        {
            // Returns Failed when there is no document, no report definition or no groups, because
            // HasGroups != true also covers null.
            var documentDefinition = this.Document?.GetDefinition<ReportDocumentDefinition>();
            if (documentDefinition?.HasGroups != true)
            {
                // there is nothing to do
                return ActionResult.Failed;
            }

            // An empty scope succeeds without enabling caching.
            if(!reportGroups.Any())
            {
                return ActionResult.Success;
            }
            try
            {
                // Caching is enabled once for the distinct sheet ids, and the outer finally
                // disables it even if a sheet throws.
                this.ApplicationClient.EnableReportingSheetCaching(this.BookName, reportGroups.Select(g => g.Sheet.Id).Distinct());
                // A single stopwatch is reused and restarted per sheet.
                var stopwatch = new Stopwatch();
                foreach (var sheetGroup in reportGroups.GroupBy(g => g.Sheet.Id))
                {
                    var worksheetClientInfo = this.GetWorksheetClientInfo(sheetGroup.Key);
                    // Protected sheets and sheets without a worksheet client are left untouched
                    // and are not timed.
                    if (worksheetClientInfo.WorksheetClient != null && !worksheetClientInfo.WorksheetClient.IsProtected)
                    {
                        var sheetName = worksheetClientInfo.WorksheetClient.SheetName;
                        try
                        {
                            // Paired with SubEventCompleted in the finally, so the event is closed
                            // even on exceptions.
                            TimingEventSource.Log.SubEventStarted(EventType.CreateOrUpdateGroup, EventType.ExecuteLogic, sheetName);
                            stopwatch.Restart();
                            var modified = this.UpdateGroups(documentDefinition, sheetGroup, worksheetClientInfo);
                            // Sorting runs after updating and always runs, even when nothing was
                            // modified, so it sees the parts as updated.
                            var sorted = this.SortGroups(sheetGroup, worksheetClientInfo);
                            if (modified || sorted)
                            {
                                // Every group in sheetGroup shares one sheet, so the first group's
                                // sheet and definition represent them all.
                                var groupInfo = sheetGroup.First();
                                var sheet = groupInfo.Sheet;
                                var definition = groupInfo.SheetDefinition;
                                definition.HasChanges = true;
                                this.AddUpdatedSheet(sheet);
                            }

                            // The timing is recorded only when the update and sort complete
                            // without throwing.
                            stopwatch.Stop();
                            this.updateGroupActionTimes.Add(new KeyValuePair<Guid, long>(sheetGroup.Key, stopwatch.ElapsedMilliseconds));
                        }
                        finally
                        {
                            TimingEventSource.Log.SubEventCompleted(EventType.CreateOrUpdateGroup, EventType.ExecuteLogic, sheetName);
                        }
                    }
                }
            }
            finally
            {
                this.ApplicationClient.DisableReportingSheetCaching(this.BookName);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Returns true when the group or its cells changed. It returns false when nothing changed
        /// or the sheet limits stopped the update.
        /// </summary>
        protected override bool UpdateGroup(ReportDocumentDefinition documentDefinition, WorksheetClientInfo worksheetClientInfo, ReportGroupInfo groupInfo)
        {
            if (documentDefinition == null)
            {
                throw new ArgumentNullException(nameof(documentDefinition));
            }

            if (worksheetClientInfo == null)
            {
                throw new ArgumentNullException(nameof(worksheetClientInfo));
            }

            if (groupInfo == null)
            {
                throw new ArgumentNullException(nameof(groupInfo));
            }

            // A missing parent node means the group's source element no longer exists.
            var parentNode = GetParentNode(groupInfo, this.ElementResultProvider);

            if (parentNode == null)
            {
                //remove the group
                groupInfo.SheetDefinition.RemoveGroup(documentDefinition, groupInfo.Sheet, groupInfo.Group, false);
                return true;
            }

            // Non-contiguous parts are not repaired here. The group is removed, and true marks the
            // sheet as changed.
            if (groupInfo.Group.Parts.Any() &&
                !groupInfo.Group.Parts.Select(p => p.Location.GetCellAddress()).AreContiguous())
            {
                // Parts are no longer contiguous
                // So we need to recreate the group;
                groupInfo.SheetDefinition.RemoveGroup(documentDefinition, groupInfo.Sheet, groupInfo.Group, false);
                return true;
            }

            // Captured before UpdateElements so parts dropped by the update can be found
            // afterwards.
            var initialLocations = groupInfo.Group.Parts.Select(p => p.Location).ToArray();
            Location lastLocation = null;
            var childIdentities = GetChildElementIdentities(parentNode);
            if (groupInfo.Group.Parts.Any())
            {
                int initialPartCount = groupInfo.Group.Parts.Count();
                int enabledChildCount = 0;


                foreach (var child in childIdentities)
                {
                    if (!groupInfo.Group.IsElementDisabled(child))
                    {
                        ++enabledChildCount;
                    }
                }

                lastLocation = this.GetLastLocation(groupInfo, new SheetInfo(groupInfo.Sheet.Id, groupInfo.Sheet.Name));
                // Example: 3 existing parts and 5 enabled children need 2 more rows. The value is
                // negative when the group shrinks.
                int nRowsNeeded = enabledChildCount - initialPartCount;
                var sheetLimitsExceeded = SheetLimitsExceeded(lastLocation.LocationInfo, worksheetClientInfo.WorksheetClient, nRowsNeeded);
                if(sheetLimitsExceeded)
                {
                    this.sheetsNotUpdatedDueToLimits.Add(groupInfo.Sheet);
                    // The group is left untouched, so nothing is counted as modified for it.
                    return false;
                }
            }

            groupInfo.Group.UpdateElements(childIdentities);

            var partChanges = false;
            // Except is deferred, so each later use recomputes it against the group's parts at
            // that moment.
            var removedPartLocations = initialLocations.Except(groupInfo.Group.Parts.Select(p => p.Location));
            if(removedPartLocations.Any())
            {
                this.AddRemovedLocations(removedPartLocations);
                worksheetClientInfo.WorksheetClient.Delete(removedPartLocations.Select(l => l.LocationInfo));
                // The first removed location's identity is passed as the reference point for the
                // location change.
                this.OnLocationsChanged(worksheetClientInfo, removedPartLocations.First().LocationInfo.Identity);
                partChanges = true;
            }

            var partsAdded = false;
            // While parts remain, new parts are appended after the current last part.
            if (groupInfo.Group.Parts.Any())
            {
                lastLocation = this.GetLastLocation(groupInfo, new SheetInfo(groupInfo.Sheet.Id, groupInfo.Sheet.Name));
                partsAdded = this.AddParts(worksheetClientInfo, groupInfo, lastLocation, e => true);
            }
            else if(removedPartLocations.Any())
            {
                //Start at the first removed part's location
                lastLocation = this.WorkbookClient.LocationManager.CreateLocation(
                    LocationHelper.GetLocationInfo(this.BookName, worksheetClientInfo.SheetInfo, removedPartLocations.Min().LocationInfo),
                    false);
                partsAdded = this.AddParts(worksheetClientInfo, groupInfo, lastLocation, e => true);
            }
            else
            {
                // Can't really add any parts because we don't have any previously existing parts, 
                // but we don't know where to start building the group parts since we don't have any previously existent parts
                // therefore we cannot determine the previous range...
                partsAdded = false;
            }
            

            // Evaluated after all additions and removals, so the locations reflect the final part
            // set.
            var locationChanges = this.UpdateLocations(worksheetClientInfo, groupInfo);

            return partsAdded || partChanges || locationChanges;
        }

        bool SortGroups(IEnumerable<ReportGroupInfo> groupInfos, WorksheetClientInfo worksheetClientInfo)
        {
            if (groupInfos == null)
            {
                throw new ArgumentNullException(nameof(groupInfos));
            }

            if (worksheetClientInfo == null)
            {
                throw new ArgumentNullException(nameof(worksheetClientInfo));
            }

            var groupsRanges = new RowColumnRangeCollection<Guid>();

            // Ends as the last group's definition. Every group here belongs to one sheet, so any
            // of them serves SortPartsAction.
            ReportSheetDefinition sheetDefinition = null;
            foreach (var groupInfo in groupInfos)
            {
                sheetDefinition = groupInfo.SheetDefinition;
                var currentGroup = sheetDefinition.GetGroup(groupInfo.Group.Id);
                // A group unknown to the sheet definition has nothing laid out to reorder.
                if(currentGroup == null)
                {
                    // This is a new group, therefore we don't need to sort it.
                    continue;
                }
                // The last-updated date is refreshed for every existing group, even ones skipped
                // below.
                groupInfo.Group.UpdateLastUpdatedDate();
                var parentNode = GetParentNode(groupInfo, this.ElementResultProvider);

                if (parentNode == null)
                {
                    // We don't have a parent node, therefore, the group has been removed already.
                    continue;
                }
                
                var childrenIdentities = GetChildElementIdentities(parentNode).ToList();
                // Fewer than two parts cannot be out of order.
                if (!groupInfo.Group.Parts.HasMoreThanOneItem())
                {
                    // not enough parts to sort anything here.
                    continue;
                }

                // Mirrors UpdateGroup, which removes non-contiguous groups.
                if (!groupInfo.Group.Parts.Select(p => p.Location.GetCellAddress()).AreContiguous())
                {
                    // We can't sort non contiguous parts.
                    continue;
                }

                if (IsSorted(groupInfo.Group, childrenIdentities))
                {
                    // The parts are already sorted in the right order.
                    continue;
                }

                // The range holds the part locations in the target (child) order, keyed by group
                // id.
                groupsRanges.Add(new RowColumnRange<Guid>(groupInfo.Group.Id, GetPartsInOrder(groupInfo.Group, childrenIdentities).Select(p => p.Location)));
            }

            if(groupsRanges.Count == 0)
            {
                // There are no groups to update.
                return false;
            }

            // Sort the parts.
            var action = new SortPartsAction<Guid>(WorkbookClient, worksheetClientInfo.WorksheetClient, sheetDefinition, groupsRanges);
            // All out-of-order groups on the sheet are sorted in one action.
            action.Execute();

            bool groupModified = false;
            // Only groups the action actually sorted get a new modified date. Any such group makes
            // the result true.
            foreach (var groupId in action.SortedRanges)
            {
                var sortedGroup = sheetDefinition.GetGroup(groupId);
                sortedGroup?.UpdateLastModifiedDate();
                groupModified = true;
            }
            return groupModified;
        }

        /// <summary>
        /// Example: children A, B, C whose parts sit at rows 5, 3, 4 give 5, 3, 4 in child order,
        /// which is not ascending, so the group needs sorting.
        /// </summary>
        static bool IsSorted(ReportGroup group, IList<ReportElementIdentity> children)
        {
            return GetPartsInOrder(group, children).Select(p => p.Location.GetCellAddress()).IsInAscendingOrder(c => c);
        }

        /// <summary>
        /// Orders the assigned element sets by the position of each set's single element among the
        /// children, then maps each set to its part.
        /// </summary>
        static IEnumerable<Part> GetPartsInOrder(ReportGroup group, IList<ReportElementIdentity> children)
        {
            return group.AssignedElementSets
                      .SortBy(children, s => s.Single())
                      .Select(s => group.GetPart(s));
        }
    }
}
