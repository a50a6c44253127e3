/*
 * Inserts one spreadsheet row per entity in the input, puts a location on each row, and adds a
 * single-identity report part for each entity that is not a group. Execute gets or creates the
 * reporting document and sheet and snapshots its report definition. It inserts the rows and
 * creates the locations, tagging each request with a fresh Guid that the lookup maps back to its
 * entity. It then builds one result per location and raises an Insert change event for all of
 * them. Revert deletes the created locations from the worksheet, drops them from the location
 * manager and restores the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class ApplyGroupElementAction : ReversibleAction, IApplyAction
    {

        /// <summary>
        /// Filled in CreateRowLocations and read in ExecuteInternal to turn each created location's
        /// correlation id back into its entity.
        /// </summary>
        private readonly IDictionary<Guid, EntityIdentityInfo> lookup =
            new Dictionary<Guid, EntityIdentityInfo>();

        private readonly List<ApplyResultInfo> result = new List<ApplyResultInfo>();
        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;
        private readonly IWorksheetClient worksheetClient;
        private readonly ApplyActionInput input;
        private readonly ReportInstanceInfo instanceInfo;
        private readonly IApplicationSettings applicationSettings;
        /// <summary>
        /// Starts as failure, so Result stays empty until an Execute has completed.
        /// </summary>
        private ActionResult actionResult = new ActionResult(ActionEndState.Failure);

        // The sheet's report definition before Execute, and the row locations Execute created,
        // for Revert.
        private ReportDefinitionSnapshot snapshot;
        private List<Location> createdLocations = new List<Location>();

        public ApplyGroupElementAction(IWorkbookClient workbookClient,
            DocumentManager documentManager,
            ApplyActionInput input,
            ReportInstanceInfo instanceInfo,
            IApplicationSettings applicationSettings)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            // The active worksheet is captured once here, so Execute and Revert act on this sheet
            // even if another one becomes active later.
            this.worksheetClient = workbookClient.GetActiveWorksheetClient();
            this.instanceInfo = instanceInfo ?? throw new ArgumentNullException(nameof(instanceInfo));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
        }

        /// <summary>
        /// Results are exposed only when the stored action result equals Success; otherwise the
        /// caller gets an empty sequence.
        /// </summary>
        public IEnumerable<ApplyResultInfo> Result => this.actionResult == ActionResult.Success ? result : Enumerable.Empty<ApplyResultInfo>();

        protected override ActionResult ExecuteInternal()
        {
            TimingEventSource.Log.EventStarted(EventType.ActionGroupsApply, string.Empty);

            // Reset at the start, so a run that throws part way leaves Result empty rather than
            // showing the previous run's entries.
            this.actionResult = new ActionResult(ActionEndState.Failure);
            this.result.Clear();

            // Get the document that the action will apply to
            TimingEventSource.Log.SubEventStarted(EventType.ActionGroupsApply, EventType.DocumentManagerOrCreateReportingDocument, string.Empty);
            var document = this.documentManager.GetOrCreateReportingDocument(
                this.workbookClient,
                this.input.ReportDate,
                this.instanceInfo,
                this.applicationSettings);
            TimingEventSource.Log.SubEventCompleted(EventType.ActionGroupsApply, EventType.DocumentManagerOrCreateReportingDocument, string.Empty);

            // Get the sheet that the action will apply to
            TimingEventSource.Log.SubEventStarted(EventType.ActionGroupsApply, EventType.DocumentManagerGetOrCreateReportingSheet, string.Empty);
            var sheet = document.GetOrCreateReportingSheet(this.worksheetClient, this.documentManager);
            // Taken before any rows or parts are added, so Revert returns the definition to its
            // state before this Execute.
            this.snapshot = ReportDefinitionSnapshot.OfSheets(document, sheet);
            TimingEventSource.Log.SubEventCompleted(EventType.ActionGroupsApply, EventType.DocumentManagerGetOrCreateReportingSheet, string.Empty);

            TimingEventSource.Log.SubEventStarted(EventType.ActionGroupsApply, EventType.CreateRowLocations, string.Empty);
            var locations = this.CreateRowLocations(sheet);
            // Kept for Revert, which deletes exactly these locations.
            this.createdLocations = locations.Values.Select(l => l.Location).ToList();
            TimingEventSource.Log.SubEventCompleted(EventType.ActionGroupsApply, EventType.CreateRowLocations, string.Empty);

            // Creating the report part
            TimingEventSource.Log.SubEventStarted(EventType.ActionGroupsApply, EventType.CreateReportPart, string.Empty);
            var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            foreach (var entry in locations)
            {
                // Get the criteria for that location
                var entityInfo = this.lookup[entry.Key];
                ReportCriteria reportCriteria = null;
                string group = null;
                // Group entities get a row and a location but no report part; their result carries
                // the group name with null criteria.
                if (!entityInfo.IsGroup)
                {
                    var location = entry.Value.Location;
                    reportCriteria = new ReportCriteria();
                    var reportElementSet = reportCriteria.AddElementSet(this.input.Instance);
                    reportElementSet.AddElementIdentity(entityInfo.Identity);
                    reportSheetDefinition.AddPart(location, reportCriteria);
                }
                else
                {
                    group = entityInfo.Name;
                }

                // One result per created location, including group rows, listed in the
                // dictionary's enumeration order.
                this.result.Add(new ApplyResultInfo
                {
                    Criteria = reportCriteria,
                    Location = entry.Value.Location,
                    GroupName = group,
                });
            }
            TimingEventSource.Log.SubEventCompleted(EventType.ActionGroupsApply, EventType.CreateReportPart, string.Empty);

            // Update the UI
            TimingEventSource.Log.SubEventStarted(EventType.ActionGroupsApply, EventType.UpdateDocumentManager, string.Empty); ;
            // The event lists every new location, group rows as well as rows with a part.
            this.documentManager.OnSheetChanged(
                this,
                new ReportDefinitionChangedEventArgs(
                    sheet,
                    document,
                    ReportDefinitionChangeType.Insert,
                    from location in locations.Values
                    select location.Location));
            TimingEventSource.Log.SubEventCompleted(EventType.ActionGroupsApply, EventType.UpdateDocumentManager, string.Empty);

            this.actionResult = new ActionResult(ActionEndState.Success);

            TimingEventSource.Log.EventCompleted(EventType.ActionGroupsApply, string.Empty);

            return this.actionResult;
        }

        protected override ActionResult RevertInternal()
        {
            // The rows that Execute inserted are deleted with their locations, and the sheet's
            // report definition is put back.
            if (this.createdLocations.Count > 0)
            {
                // Skipped when no locations were created, e.g. for an empty entity list.
                this.worksheetClient.Delete(this.createdLocations.Select(l => l.LocationInfo));
                this.workbookClient.LocationManager.RemoveLocations(this.createdLocations);
            }

            // Requires a snapshot set by ExecuteInternal.
            this.snapshot.Restore(this.documentManager, this);
            this.result.Clear();
            return ActionResult.Success;
        }

        private Dictionary<Guid, CreateLocationResult> CreateRowLocations(Sheet sheet)
        {
            var locationList = new List<CreateLocationArguments>();

            // Row offset from the first target row; entity n goes n rows below it.
            var offset = 0;

            // Get starting offset of the first row
            var currentExcelLocation = LocationHelper.GetCellAddress(this.input.Locations[0]).Row;

            // It's better to insert all the empty rows beforehand
            this.worksheetClient.InsertRows(currentExcelLocation - 1, this.input.TotalCount);

            // Read once, because every location in the loop uses the same workbook name.
            var fullName = this.workbookClient.FullName;
            foreach (var entityIdentityInfo in this.input.EntityIdentityInfoList)
            {
                // A fresh Guid per entity, so two equal entity entries still get separate rows and
                // separate lookup entries.
                var requestId = Guid.NewGuid();
                this.lookup.Add(requestId, entityIdentityInfo);

                // Example: if the first input location is in row 10 and there are three entities,
                // the locations go in column 0 of rows 10, 11 and 12.
                var info = LocationHelper.GetLocationInfo(
                    fullName,
                    sheet.Id,
                    new CellAddress(currentExcelLocation + offset, 0));
                var args = new CreateLocationArguments(info, requestId);

                locationList.Add(args);
                offset++;
            }

            // Quick fix to cover unexpected OutOfRange exception thrown in Excel
            if (locationList.Count <= 0)
            {
                // The rows from InsertRows above have already been inserted by the time this
                // returns.
                return new Dictionary<Guid, CreateLocationResult>();
            }

            // Keyed by correlation id; ExecuteInternal uses each key in the lookup, so every
            // returned id must match a request Guid added above.
            return this.workbookClient
                .LocationManager.CreateLocations(locationList).ToDictionary(r => r.CorrelationId);
        }
    }
}
