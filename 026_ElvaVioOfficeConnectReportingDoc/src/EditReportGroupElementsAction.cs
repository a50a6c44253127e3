/*
 * Turns report elements on and off inside one report group on a sheet, then reshapes the group's
 * parts and cells to match. ExecuteInternal returns early when there is nothing to do, fails when
 * the document has no groups, and cancels when the worksheet is missing or protected. Otherwise it
 * enables sheet caching and passes the single group to the inherited UpdateGroups. The UpdateGroup
 * override removes a group that is broken, non-contiguous or left with nothing to enable. If not,
 * it checks sheet limits, applies the element changes, deletes the cells of dropped parts and adds
 * new parts. It reports whether the sheet changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class EditReportGroupElementsAction : ReportGroupsAction
    {
        private readonly ReportGroupInfo reportGroupInfo;
        private readonly HashSet<ReportElementIdentity> elementsToEnable;
        private readonly HashSet<ReportElementIdentity> elementsToDisable;

        /// <summary>
        /// Both lists are copied into hash sets, so duplicates collapse and the later Contains
        /// checks are cheap. A null list makes the HashSet constructor throw.
        /// </summary>
        public EditReportGroupElementsAction(Document document, ISpreadsheetApplicationClient applicationClient, IWorkbookClient workbookClient, DataInstance dataInstance, IReportElementResultProvider elementResultProvider,
            ReportGroupInfo reportGroup, IEnumerable<ReportElementIdentity> elementsToEnable, IEnumerable<ReportElementIdentity> elementsToDisable) :
            base(document, applicationClient, workbookClient, dataInstance, elementResultProvider)
        {
            this.reportGroupInfo = reportGroup ?? throw new ArgumentNullException("reportGroup");
            this.elementsToEnable = new HashSet<ReportElementIdentity>(elementsToEnable);
            this.elementsToDisable = new HashSet<ReportElementIdentity>(elementsToDisable);
        }

        /// <summary>
        /// Set to true when UpdateGroup declines to add parts because of sheet limits. This class
        /// never sets it back to false.
        /// </summary>
        public bool SheetsNotUpdatedDueToLimitations { get; private set; }

        protected override ActionResult ExecuteInternal()
        {
            // With nothing to enable or disable, the action succeeds without touching the
            // document.
            if (this.elementsToEnable.IsNullOrEmpty() && this.elementsToDisable.IsNullOrEmpty())
            {
                return ActionResult.Success;
            }

            var reportDefinition = this.Document?.GetDefinition<ReportDocumentDefinition>();
            // A missing document or definition, or a definition without groups, counts as failure.
            // A group info without a group, checked below, counts as nothing to do.
            if (reportDefinition?.HasGroups != true)
            {
                return ActionResult.Failed;
            }

            if (this.reportGroupInfo?.HasReportGroup != true)
            {
                return ActionResult.Success;
            }

            // Caching is enabled only for the group's sheet, but the finally block disables it for
            // the whole book, including on the Canceled return.
            try
            {
                //Turn on caching
                this.ApplicationClient.EnableReportingSheetCaching(this.BookName, new[] { this.reportGroupInfo.Sheet.Id });

                var worksheetClientInfo = this.GetWorksheetClientInfo(this.reportGroupInfo.Sheet.Id);
                // A missing or protected worksheet cancels the action before any group is touched.
                if (worksheetClientInfo.WorksheetClient == null || worksheetClientInfo.WorksheetClient.IsProtected)
                {
                    return ActionResult.Canceled;
                }

                bool sheetChanged = this.UpdateGroups(reportDefinition, new[] { this.reportGroupInfo }, worksheetClientInfo);
                // Only a changed sheet is flagged as having changes and recorded as updated.
                if (sheetChanged)
                {
                    var sheet = this.reportGroupInfo.Sheet;
                    var sheetDefinition = this.reportGroupInfo.SheetDefinition;
                    sheetDefinition.HasChanges = true;
                    this.AddUpdatedSheet(sheet);
                }
            }
            finally
            {
                //Turn caching off
                this.ApplicationClient.DisableReportingSheetCaching(this.BookName);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Returns true when the sheet was altered in any way, which includes removing the group
        /// outright. Returns false when the sheet limits would be exceeded.
        /// </summary>
        protected override bool UpdateGroup(ReportDocumentDefinition documentDefinition, WorksheetClientInfo worksheetClientInfo, ReportGroupInfo groupInfo)
        {
            if (documentDefinition == null)
            {
                throw new ArgumentNullException("documentDefinition");
            }

            if (worksheetClientInfo == null)
            {
                throw new ArgumentNullException("worksheetClientInfo");
            }

            if (groupInfo == null)
            {
                throw new ArgumentNullException("groupInfo");
            }

            var parentNode = GetParentNode(groupInfo, this.ElementResultProvider);

            // if parent node is null the definition is broken
            if (parentNode == null)
            {
                groupInfo.SheetDefinition.RemoveGroup(documentDefinition, groupInfo.Sheet, groupInfo.Group, false);
                return true;
            }

            // Parts whose cell addresses are not contiguous also make the group invalid, so it is
            // removed the same way. A group with no parts skips this check.
            if (groupInfo.Group.Parts.Any())
            {
                var addresses = groupInfo.Group.Parts.Select(p => p.Location.GetCellAddress());
                if (!addresses.AreContiguous())
                {
                    groupInfo.SheetDefinition.RemoveGroup(documentDefinition, groupInfo.Sheet, groupInfo.Group, false);
                    return true;
                }
            }

            // The parts are copied before the enable step so the dropped ones can be found
            // afterwards by set difference.
            var oldParts = groupInfo.Group.Parts.ToArray();

            // With nothing to enable, every tier is emptied and the group is removed rather than
            // left with no parts, and the sheet counts as changed.
            if (this.elementsToEnable.IsNullOrEmpty())
            {
                foreach (var tier in groupInfo.Group.ReportGroupTiers)
                {
                    tier?.RemoveAllElements();
                }

                groupInfo.SheetDefinition.RemoveGroup(documentDefinition, groupInfo.Sheet, groupInfo.Group, false);
                return true;
            }

            Location latestLocation = null;
            var sheetInfo = new SheetInfo(groupInfo.Sheet.Id, groupInfo.Sheet.Name);
            if (groupInfo.Group.Parts.Any())
            {
                latestLocation = this.WorkbookClient.LocationManager.GetLocations(groupInfo.Group.Parts.Select(p => LocationHelper.GetLocationInfo(this.BookName, sheetInfo, p.Location.LocationInfo))).Max();
                int existingPartCount = groupInfo.Group.Parts.Count();
                // This is the number of extra parts measured from the greatest current location.
                // For example, 3 existing parts and 5 elements to enable give 2, while 5 existing
                // parts and 2 to enable give -3.
                int newPartCount = this.elementsToEnable.Count - existingPartCount;
                bool sheetLimitsExceeded = SheetLimitsExceeded(latestLocation.LocationInfo, worksheetClientInfo.WorksheetClient, newPartCount);
                if (sheetLimitsExceeded)
                {
                    // Returning here leaves the group unchanged, so ExecuteInternal does not flag
                    // the sheet.
                    this.SheetsNotUpdatedDueToLimitations = true;
                    return false;
                }
            }

            groupInfo.Group.EnableAndDisableElements(this.elementsToEnable, this.elementsToDisable);

            // The query is lazy and re-evaluated at each use, so it always compares oldParts
            // against Group.Parts as they are at that moment.
            IEnumerable<Location> removedLocations = oldParts.Except(groupInfo.Group.Parts).Select(p => p.Location);
            bool locationsChanged = false;
            if (removedLocations.Any())
            {
                // The dropped cells are recorded, deleted from the worksheet, and signalled using
                // the identity of the first removed location.
                AddRemovedLocations(removedLocations);
                worksheetClientInfo.WorksheetClient.Delete(removedLocations.Select(l => l.LocationInfo));
                this.OnLocationsChanged(worksheetClientInfo, removedLocations.First().LocationInfo.Identity);
                locationsChanged = true;
            }

            bool partsChanged = false;
            // New parts are added from the greatest remaining location. The filter admits only
            // elements being enabled and not also disabled, so an element in both sets is never
            // added.
            if (groupInfo.Group.Parts.Any())
            {
                latestLocation = this.WorkbookClient.LocationManager.GetLocations(groupInfo.Group.Parts.Select(p => LocationHelper.GetLocationInfo(this.BookName, sheetInfo, p.Location.LocationInfo))).Max();
                partsChanged = this.AddParts(worksheetClientInfo, groupInfo, latestLocation, e => this.elementsToEnable.Contains(e) && !this.elementsToDisable.Contains(e));
            }
            else if (removedLocations.Any())
            {
                // When every part was dropped, the smallest removed location is recreated and used
                // as the anchor, so new parts start where the group used to begin.
                latestLocation = this.WorkbookClient.LocationManager.CreateLocation(LocationHelper.GetLocationInfo(this.BookName, worksheetClientInfo.SheetInfo, removedLocations.Min().LocationInfo), false);
                partsChanged = this.AddParts(worksheetClientInfo, groupInfo, latestLocation, e => this.elementsToEnable.Contains(e) && !this.elementsToDisable.Contains(e));
            }
            else
            {
                partsChanged = false;
            }

            // UpdateLocations runs on every path that reaches here, and its result also counts as
            // a change.
            bool locationsUpdated = this.UpdateLocations(worksheetClientInfo, groupInfo);

            groupInfo.Group.UpdateLastModifiedDate();
            return (partsChanged || locationsChanged || locationsUpdated);
        }
    }
}
