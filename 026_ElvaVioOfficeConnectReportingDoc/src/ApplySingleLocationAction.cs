/*
 * Adds a set of entity identities as report criteria for one cell location in the active
 * worksheet, as a reversible step. Execute gets or creates the reporting document for the report
 * date and data instance, then the reporting sheet. It snapshots the sheet's report definition,
 * inserts a row when the helper calls for one, creates the location, and merges the identities
 * into the criteria of the report part there. Listeners are told through the document manager's
 * sheet-changed event. Revert restores the snapshot and empties Result. The timing log brackets
 * the whole run and each stage with started and completed events.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.DocumentModel.Managers;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.Reporting.DataAdapter;

    public class ApplySingleLocationAction : ReversibleAsyncAction, IApplyAction
    {
        private readonly IWorkbookClientAsync workbookClient;
        private readonly DocumentManager documentManager;
        private readonly ILocationInfo locationInfo;
        private readonly List<EntityIdentityInfo> entityIdentities;
        private readonly DateTime reportDate;
        private readonly DataInstance dataInstance;
        private readonly ReplacePromptResponse replaceResponse;
        private readonly IApplicationSettings applicationSettings;

        /// <summary>
        /// Yields the collected results only when the last Execute reached Success. A run that
        /// stopped early gives an empty sequence. After Revert it is also empty, because Revert
        /// clears the list.
        /// </summary>
        public IEnumerable<ApplyResultInfo> Result => this.actionResult == ActionResult.Success ? this.result : Enumerable.Empty<ApplyResultInfo>();

        private readonly List<ApplyResultInfo> result = new List<ApplyResultInfo>();

        /// <summary>
        /// Starts as None and is reset to None at the start of each Execute. Only the path that
        /// updates the definition sets it to Success.
        /// </summary>
        private ActionResult actionResult = new ActionResult(ActionEndState.None);

        // The sheet's report definition as it was before Execute, for Revert.
        private ReportDefinitionSnapshot snapshot;

        /// <summary>
        /// Rejects null services, a null location, a null data instance, and a null or empty
        /// identity list. reportDate and replaceResponse are taken as given. The identities are
        /// copied into a new list, so the passed sequence is enumerated once here and later changes
        /// to it do not reach this action.
        /// </summary>
        public ApplySingleLocationAction(
            IWorkbookClientAsync workbookClient,
            DocumentManager documentManager,
            ILocationInfo locationInfo,
            IEnumerable<EntityIdentityInfo> entityIdentities,
            DateTime reportDate,
            DataInstance dataInstance,
            ReplacePromptResponse replaceResponse,
            IApplicationSettings applicationSettings)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            if (documentManager == null)
            {
                throw new ArgumentNullException("documentManager");
            }

            if (locationInfo == null)
            {
                throw new ArgumentNullException("locationInfo");
            }

            if (entityIdentities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "entityIdentities");
            }

            if (dataInstance == null)
            {
                throw new ArgumentNullException("dataInstance");
            }

            if (applicationSettings == null)
            {
                throw new ArgumentNullException("applicationSettings");
            }

            this.workbookClient = workbookClient;
            this.documentManager = documentManager;
            this.locationInfo = locationInfo;
            this.entityIdentities = entityIdentities.ToList();
            this.reportDate = reportDate;
            this.dataInstance = dataInstance;
            this.replaceResponse = replaceResponse;
            this.applicationSettings = applicationSettings;
        }

        protected override async Task<ActionResult> ExecuteInternalAsync()
        {
            TimingEventSource.Log.EventStarted(EventType.TTApplySingleLocation, string.Empty);
            // Reset here so a repeated Execute that stops early does not report the previous run's
            // Success.
            this.actionResult = new ActionResult(ActionEndState.None);

            TimingEventSource.Log.SubEventStarted(EventType.TTApplySingleLocation, EventType.TTTApplySingleLocationGetOrCreateReportingDocument, string.Empty);
            Document document =
                await this.documentManager.GetOrCreateReportingDocumentAsync(this.workbookClient, this.reportDate, new ReportInstanceInfo(this.dataInstance), this.applicationSettings).ConfigureAwait(false);
            TimingEventSource.Log.SubEventCompleted(EventType.TTApplySingleLocation, EventType.TTTApplySingleLocationGetOrCreateReportingDocument, string.Empty);

            // A null document, or a null sheet below, ends the run in the None state with nothing
            // changed and Result empty.
            if (document != null)
            {
                IWorksheetClientAsync worksheetClient = await this.workbookClient.GetActiveWorksheetClientAsync().ConfigureAwait(false);
                TimingEventSource.Log.SubEventStarted(EventType.TTApplySingleLocation, EventType.TTTApplySingleLocationGetOrCreateReportingSheet, string.Empty);
                Sheet sheet = await document.GetOrCreateReportingSheetAsync(worksheetClient, this.documentManager).ConfigureAwait(false);
                TimingEventSource.Log.SubEventCompleted(EventType.TTApplySingleLocation, EventType.TTTApplySingleLocationGetOrCreateReportingSheet, string.Empty);

                if (sheet != null)
                {
                    // Taken before the row insert and every definition change below, so Revert can
                    // put the definition back as it was. If Execute stopped earlier, snapshot
                    // stays null.
                    this.snapshot = ReportDefinitionSnapshot.OfSheets(document, sheet);
                    string bookName = await this.workbookClient.GetNameAsync().ConfigureAwait(false);
                    TimingEventSource.Log.SubEventStarted(
                        EventType.TTApplySingleLocation, EventType.TTTApplySingleLocationConditionalInsertRow, string.Empty);
                    await ApplyActionHelper.ConditionallyInsertRowAsync(
                        this.workbookClient.LocationManagerAsync, bookName, sheet, this.locationInfo, worksheetClient).ConfigureAwait(false);
                    TimingEventSource.Log.SubEventCompleted(
                        EventType.TTApplySingleLocation, EventType.TTTApplySingleLocationConditionalInsertRow, string.Empty);
                    TimingEventSource.Log.SubEventStarted(EventType.TTApplySingleLocation, EventType.TTTApplySingleLocationCreateLocation, string.Empty);
                    // The location info for the new location is built from the workbook name, the
                    // reporting sheet's id and the given location info.
                    Location location =
                        await this.workbookClient.LocationManagerAsync.CreateLocationAsync(LocationHelper.GetLocationInfo(bookName, sheet.Id, this.locationInfo))
                        .ConfigureAwait(false);
                    CellAddress cellAddress = LocationHelper.GetCellAddress(location);
                    TimingEventSource.Log.SubEventCompleted(EventType.TTApplySingleLocation, EventType.TTTApplySingleLocationCreateLocation, string.Empty);

                    TimingEventSource.Log.SubEventStarted(EventType.TTApplySingleLocation, EventType.TTTApplySingleLocationUpdateDef, string.Empty);

                    ReportSheetDefinition definition = sheet.GetDefinition<ReportSheetDefinition>();

                    // The part is looked up through the location found at the created location's
                    // row and column, not through the created location object itself.
                    Location locationInSheet =
                        await LocationHelper.GetLocationAsync(this.workbookClient.LocationManagerAsync, bookName, sheet.Id, cellAddress.Row, cellAddress.Column)
                        .ConfigureAwait(false);

                    ReportPart part = definition.GetPart(locationInSheet);
                    ReportCriteria existingCriteria = part?.Criteria;
                    ReportElementSet existingCriteriaElementSet;

                    // There are three cases: criteria with an element set for this data instance,
                    // criteria without one, and no criteria at all. In each case
                    // existingCriteriaElementSet is set before the identities are added.
                    if (existingCriteria != null)
                    {
                        existingCriteriaElementSet = existingCriteria.GetElementSet(this.dataInstance);
                        if (existingCriteriaElementSet == null)
                        {
                            // Same criteria but different data source
                            existingCriteriaElementSet = existingCriteria.AddElementSet(this.dataInstance);
                        }
                        else if (this.replaceResponse == ReplacePromptResponse.Replace)
                        {
                            // Replace applies only when an element set for this data instance
                            // already exists. A temporary criteria built from the new identities
                            // is used to remove the types the existing criteria shares with them,
                            // so the new identities take their place. Any other response keeps the
                            // existing identities alongside the new ones.
                            ReportCriteria criteriaToRemove = new ReportCriteria(this.dataInstance, this.entityIdentities.Select(e => e.Identity));
                            existingCriteria.RemoveTypesInCommonWith(criteriaToRemove);
                        }
                    }
                    else
                    {
                        // No criteria in the report
                        existingCriteria = new ReportCriteria();
                        existingCriteriaElementSet = existingCriteria.AddElementSet(this.dataInstance);
                        // Only this branch registers a part, keyed by the newly created location.
                        // In the other branches the part already exists, and the identities are
                        // added through the criteria object read from it.
                        definition.UpdateOrCreatePart(location, existingCriteria);
                    }

                    // Each identity is added to the chosen element set, in the order given.
                    foreach (EntityIdentityInfo entityIdentity in this.entityIdentities)
                    {
                        existingCriteriaElementSet.AddElementIdentity(entityIdentity.Identity);
                    }

                    // Exactly one result per successful run, carrying the criteria the location
                    // now uses. GroupName is left null.
                    this.result.Add(
                        new ApplyResultInfo
                        {
                            Criteria = existingCriteria,
                            GroupName = null,
                            Location = location
                        });
                    TimingEventSource.Log.SubEventCompleted(EventType.TTApplySingleLocation, EventType.TTTApplySingleLocationUpdateDef, string.Empty);

                    TimingEventSource.Log.SubEventStarted(EventType.TTApplySingleLocation, EventType.TTTApplySingleLocationSheetChanged, string.Empty);
                    // Raised after the definition change, naming only the new location with the
                    // CreateUpdatePart change type.
                    this.documentManager.OnSheetChanged(
                        this,
                        new ReportDefinitionChangedEventArgs(sheet, document, ReportDefinitionChangeType.CreateUpdatePart, new[] { location }));
                    TimingEventSource.Log.SubEventCompleted(EventType.TTApplySingleLocation, EventType.TTTApplySingleLocationSheetChanged, string.Empty);

                    // Reached only when both the document and the sheet were found. This is what
                    // makes Result non-empty.
                    this.actionResult = new ActionResult(ActionEndState.Success);
                }
            }

            TimingEventSource.Log.EventCompleted(EventType.TTApplySingleLocation, string.Empty);
            return this.actionResult;
        }

        protected override async Task<ActionResult> RevertInternalAsync()
        {
            // A run that ended before the sheet was found left no snapshot, so only the results
            // are cleared. Success is returned in every case.
            this.snapshot?.Restore(this.documentManager, this);
            this.result.Clear();
            return ActionResult.Success;
        }
    }
}
