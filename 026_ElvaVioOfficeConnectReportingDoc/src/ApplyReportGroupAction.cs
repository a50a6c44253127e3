/*
 * Inserts a report group into the active worksheet and records which report parts joined it.
 * ExecuteInternal gets or creates the reporting document and sheet, asks the derived class through
 * CreateLocations to make room and create one location per new slice, then adds a group to the
 * sheet definition. It hands those locations to the shared apply input and runs an
 * ApplyMultipleLocationAction synchronously to fill them. Only when that insertion succeeds does
 * AddPartsToGroup attach each location's report part to the group and fill the result list, and
 * only then is the sheet-changed event raised. Result exposes that list only after a successful
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Derived classes supply only CreateLocations, which decides where the new slices go; the
    /// order of steps in ExecuteInternal is fixed here.
    /// </summary>
    public abstract class ApplyReportGroupAction : ReversibleAction, IApplyAction
    {
        private readonly DocumentManager documentManager;
        private readonly DataInstance dataInstance;
        /// <summary>
        /// Not readonly because it is assigned in ExecuteInternal; AddPartsToGroup reads it, so it
        /// must run after that assignment.
        /// </summary>
        private ReportSheetDefinition reportSheetDefinition;
        /// <summary>
        /// Appended to by AddPartsToGroup, one entry per location that has a report part, and
        /// returned by Result.
        /// </summary>
        private readonly List<ApplyResultInfo> internalResult = new List<ApplyResultInfo>();
        /// <summary>
        /// Filled from CreateLocations during execution, then shared with the apply input, the
        /// sheet-changed event and AddPartsToGroup.
        /// </summary>
        private readonly List<Location> newLocations = new List<Location>();
        private readonly DateTime reportDate;
        private readonly ReportGroupInputToAction input;
        private readonly string bookName;
        private readonly IApplicationSettings applicationSettings;
        /// <summary>
        /// Starts as NotStarted, so Result returns an empty sequence before the action has run.
        /// </summary>
        private ActionResult actionResult = new ActionResult(ActionEndState.NotStarted);

        public IEnumerable<ApplyResultInfo> Result
        {
            get
            {
                // Any outcome other than success, including not yet run, yields an empty sequence
                // rather than a partial list.
                if (actionResult != ActionResult.Success)
                {
                    return Enumerable.Empty<ApplyResultInfo>();
                }

                return internalResult;
            }
        }

        protected IWorkbookClient WorkbookClient { get; }

        protected IWorksheetClient WorksheetClient { get; }

        protected ApplyReportGroupAction(IWorkbookClient workbookClient, DocumentManager documentManager,
            ReportGroupInputToAction input, DataInstance dataInstance, DateTime reportDate, IApplicationSettings applicationSettings)
        {
            this.WorkbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            // The worksheet is captured at construction, so rows or columns are inserted into the
            // sheet that was active then, even if another sheet is active at execution.
            this.WorksheetClient = workbookClient.GetActiveWorksheetClient();
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
            this.reportDate = reportDate;
            // Captured once and used only to tag the timing events.
            bookName = workbookClient.FullName;
        }

        protected override ActionResult ExecuteInternal()
        {
            TimingEventSource.Log.EventStarted(EventType.ApplyReportGroupAction, bookName);
            // Reset so that Result stays empty if anything throws before the insertion result is
            // assigned.
            actionResult = new ActionResult(ActionEndState.NotStarted);
            (Document, Sheet) doc = GetActiveDocumentAndSheet();
            Document document = doc.Item1;
            Sheet sheet = doc.Item2;
            ReportDocumentDefinition documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            // Get the new locations from the provided input using the concrete class implementation of CreateLocations
            TimingEventSource.Log.SubEventStarted(EventType.ApplyReportGroupAction, EventType.CreateLocations, bookName);
            // AddRange enumerates the returned sequence, so the worksheet insertion and location
            // creation in the derived class both happen here, before the group exists.
            newLocations.AddRange(CreateLocations(input, sheet));
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportGroupAction, EventType.CreateLocations, bookName);
            // Create the group
            TimingEventSource.Log.SubEventStarted(EventType.ApplyReportGroupAction, EventType.GetOrCreateGroup, bookName);
            // The group is created from the parent element and the identities of the enabled and
            // disabled elements before any data is inserted; if insertion fails it stays in the
            // sheet definition without parts.
            ReportGroup newGroup = reportSheetDefinition.AddGroup(documentDefinition, sheet,
                dataInstance,
                input.ParentElement,
                input.EnabledElements.Select(e => e.Identity),
                input.DisabledElements.Select(e => e.Identity));
            // The new locations reach ApplyMultipleLocationAction through the same input object it
            // receives below.
            input.BaseApplyActionInput.SetCreatedLocations(newLocations);

            // Handles the insertion
            ApplyMultipleLocationAction applyMultipleLocationAction = new ApplyMultipleLocationAction(
                WorkbookClient, documentManager,
                input.BaseApplyActionInput,
                new ReportInstanceInfo(dataInstance),
                ReplacePromptResponse.AcceptAll,
                false, applicationSettings);
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportGroupAction, EventType.GetOrCreateGroup, bookName);
            // Inserts the data as defined in the custom insertion method
            TimingEventSource.Log.SubEventStarted(EventType.ApplyReportGroupAction, EventType.InsertMultiple, bookName);
            // Blocks on the asynchronous insertion because this method is synchronous.
            actionResult = applyMultipleLocationAction.ExecuteAsync().GetAwaiter().GetResult();
            if (actionResult == ActionResult.Success)
            {
                // Parts are attached only after a successful insertion.
                AddPartsToGroup(newGroup);
                // The event carries the new locations so listeners know which slices were added.
                documentManager.OnSheetChanged(this,
                    new ReportDefinitionChangedEventArgs(sheet, document, ReportDefinitionChangeType.NewSheetAdded, newLocations));
            }

            TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportGroupAction, EventType.InsertMultiple, bookName);
            TimingEventSource.Log.EventCompleted(EventType.ApplyReportGroupAction, bookName);
            return actionResult;
        }

        /// <summary>
        /// Call this function after the custom inserter has completed insertion. Will add the elements to the group and mark them as their own slices.
        /// </summary>
        /// <param name="newGroup"></param>
        private void AddPartsToGroup(ReportGroup newGroup)
        {
            TimingEventSource.Log.SubEventStarted(EventType.ApplyReportGroupAction, EventType.AddPartsToGroup, bookName);
            // The check runs after the sub-event start is logged, so a null group throws without
            // the matching completion being logged.
            if (newGroup == null)
            {
                throw new ArgumentNullException(nameof(newGroup));
            }

            foreach (Location location in newLocations)
            {
                // A location with no report part is logged and skipped and adds nothing to Result.
                ReportPart reportPart = reportSheetDefinition.GetPart(location);
                if (reportPart != null)
                {
                    // The part's criteria are resolved to element identities in the current data
                    // instance to form the slice key within the group.
                    var criteria =
                        new PrimaryElementSet(reportPart.Criteria.GetElementIdentities(dataInstance));
                    newGroup.AddPart(criteria, reportPart);
                    // The result keeps the part's own criteria object together with the location
                    // and the group's display name.
                    internalResult.Add(new ApplyResultInfo
                        {Criteria = reportPart.Criteria, Location = location, GroupName = newGroup.DisplayName});
                }
                else
                {
                    Logger.WriteError("Could not find a group reportPart on group location.");
                }
            }

            TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportGroupAction, EventType.AddPartsToGroup, bookName);
        }

        protected override ActionResult RevertInternal()
        {
            throw new NotImplementedException();
        }

        private (Document, Sheet) GetActiveDocumentAndSheet()
        {
            // reportDate and dataInstance are used only here, to find or create the reporting
            // document.
            Document document = documentManager.GetOrCreateReportingDocument(WorkbookClient, reportDate,
                new ReportInstanceInfo(dataInstance), applicationSettings);
            Sheet sheet = document.GetOrCreateReportingSheet(WorksheetClient, documentManager);
            return (document, sheet);
        }

        /// <summary>
        /// Both implementations shown reject null arguments, insert TotalCount rows or columns into
        /// WorksheetClient and return one location per inserted line.
        /// </summary>
        protected abstract IEnumerable<Location> CreateLocations(ReportGroupInputToAction dataToApply, Sheet sheet);
    }
}
