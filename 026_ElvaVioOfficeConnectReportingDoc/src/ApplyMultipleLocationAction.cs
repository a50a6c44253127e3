/*
 * Applies a list of entity identities to worksheet locations as one reversible action by writing
 * each identity into the report criteria of the sheet's report definition. ExecuteInternalAsync
 * gets or creates the reporting document and sheet and snapshots the definition. It may then
 * insert a row, and either creates new locations or pairs already-created ones with identities.
 * The resulting dictionary goes to Apply, which looks up each entry's identity through the shared
 * lookup dictionary filled while the locations were built. Result exposes the per-location
 * criteria only after a successful run, and RevertInternalAsync restores the snapshot and clears
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class ApplyMultipleLocationAction : ReversibleAsyncAction, IApplyAction
    {
        /// <summary>
        /// Convenience overload that always fires the sheet-changed event after applying.
        /// </summary>
        public ApplyMultipleLocationAction(IWorkbookClientAsync workbookClient, DocumentManager documentManager,
            ApplyActionInput input, ReportInstanceInfo instanceInfo,
            ReplacePromptResponse replaceResponse, IApplicationSettings applicationSettings)
            : this(workbookClient, documentManager, input, instanceInfo, replaceResponse, true, applicationSettings)
        {
        }


        private readonly IWorkbookClientAsync workbookClient;
        private readonly DocumentManager documentManager;
        private readonly ApplyActionInput input;
        private Document document;
        private readonly ReportInstanceInfo instanceInfo;
        private readonly ReplacePromptResponse replaceResponse;
        /// <summary>
        /// Maps the correlation Guid generated for each location to its entity identity;
        /// CreateLocations or CreateLocationLookupItem must fill it before Apply indexes it, or the
        /// indexer throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Guid, EntityIdentityInfo> lookup = new Dictionary<Guid, EntityIdentityInfo>();

        /// <summary>
        /// Replaced in the constructor by a copy of the input list, indexed in step with
        /// input.Locations in CreateLocations.
        /// </summary>
        private readonly List<EntityIdentityInfo> entityIdentityInfos = new List<EntityIdentityInfo>();

        private readonly List<ApplyResultInfo> result = new List<ApplyResultInfo>();

        /// <summary>
        /// Starts in the invalid state so Result stays empty until an execution succeeds.
        /// </summary>
        private ActionResult actionResult = new ActionResult(ActionEndState.InvalidEndState);

        private readonly bool fireSheetChangeEvent = true;
        private readonly IApplicationSettings applicationSettings;

        // The sheet's report definition as it was before Execute, for Revert.
        private ReportDefinitionSnapshot snapshot;

        /// <summary>
        /// Yields the collected results only while the last outcome equals ActionResult.Success,
        /// otherwise an empty sequence.
        /// </summary>
        public IEnumerable<ApplyResultInfo> Result
        {
            get
            {
                if (actionResult == ActionResult.Success)
                {
                    return result;
                }

                return Enumerable.Empty<ApplyResultInfo>();
            }
        }

        public ApplyMultipleLocationAction(IWorkbookClientAsync workbookClient, DocumentManager documentManager,
            ApplyActionInput input, ReportInstanceInfo instanceInfo, ReplacePromptResponse replaceResponse, bool fireSheetChangeEvent, IApplicationSettings applicationSettings)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            // ToList takes a separate copy, so later changes to the input's list do not shift the
            // indexes used in CreateLocations.
            entityIdentityInfos = this.input.EntityIdentityInfoList.ToList();
            this.instanceInfo = instanceInfo ?? throw new ArgumentNullException(nameof(instanceInfo));
            // Not null-checked; it is only compared against enum values in UpdateCriteria.
            this.replaceResponse = replaceResponse;
            this.fireSheetChangeEvent = fireSheetChangeEvent;
            this.applicationSettings = applicationSettings ?? throw new ArgumentNullException(nameof(applicationSettings));
        }

        protected override async Task<ActionResult> ExecuteInternalAsync()
        {
            TimingEventSource.Log.EventStarted(EventType.ApplyReport, string.Empty);
            // Reset at the start of every execution so a run that stops early reports
            // InvalidEndState.
            actionResult = new ActionResult(ActionEndState.InvalidEndState);

            //* Get report instance
            TimingEventSource.Log.SubEventStarted(EventType.ApplyReport, EventType.ApplyGetDocument, string.Empty);
            document = await documentManager.GetOrCreateReportingDocumentAsync(
                workbookClient, input.ReportDate, instanceInfo, applicationSettings).ConfigureAwait(false);
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyReport, EventType.ApplyGetDocument, string.Empty);
            // If the document, or below it the sheet, is null, nothing is changed and the action
            // ends as InvalidEndState.
            if (document != null)
            {
                // Get sheet client to wrap calls in a request
                var worksheetClient = await workbookClient.GetActiveWorksheetClientAsync().ConfigureAwait(false);

                TimingEventSource.Log.SubEventStarted(EventType.ApplyReport, EventType.ApplyGetSheet, string.Empty);
                var sheet = await document.GetOrCreateReportingSheetAsync(worksheetClient, documentManager).ConfigureAwait(false);
                TimingEventSource.Log.SubEventCompleted(EventType.ApplyReport, EventType.ApplyGetSheet, string.Empty);
                if (sheet != null)
                {
                    // Taken before any edit so Revert returns the definition to its state before
                    // this execution.
                    snapshot = ReportDefinitionSnapshot.OfSheets(document, sheet);
                    var bookName = await workbookClient.GetNameAsync().ConfigureAwait(false);
                    // Apply form changes
                    TimingEventSource.Log.SubEventStarted(EventType.ApplyReport, EventType.ApplyInsertRow, string.Empty);
                    // Only the first location is passed, so input.Locations must have at least one
                    // entry or the index throws.
                    await ApplyActionHelper.ConditionallyInsertRowAsync(
                        workbookClient.LocationManagerAsync, bookName, sheet, input.Locations[0],
                        worksheetClient).ConfigureAwait(false);
                    TimingEventSource.Log.SubEventCompleted(EventType.ApplyReport, EventType.ApplyInsertRow, string.Empty);

                    TimingEventSource.Log.SubEventStarted(EventType.ApplyReport, EventType.ApplyCreateLocations, string.Empty);
                    Dictionary<Guid, CreateLocationResult> locations;
                    // A report-group sub-action reuses input.CreatedLocations rather than asking
                    // the location manager for new ones.
                    if (input.IsReportGroupApplySubAction)
                    {
                        locations = CreateLocationLookupFromExistingLocations();
                    }
                    else
                    {
                        locations = await CreateLocations(bookName, sheet).ConfigureAwait(false);
                    }
                    TimingEventSource.Log.SubEventCompleted(EventType.ApplyReport, EventType.ApplyCreateLocations, string.Empty);

                    TimingEventSource.Log.SubEventStarted(EventType.ApplyReport, EventType.ApplyApplyToLocations, string.Empty);
                    var definition = sheet.GetDefinition<ReportSheetDefinition>();
                    // Runs before the change event so listeners see the updated definition.
                    Apply(definition, locations);
                    TimingEventSource.Log.SubEventCompleted(EventType.ApplyReport, EventType.ApplyApplyToLocations, string.Empty);

                    TimingEventSource.Log.SubEventStarted(EventType.ApplyReport, EventType.ApplyFireChangeEvent, string.Empty);
                    // Callers that pass false must raise any notification themselves.
                    if (fireSheetChangeEvent)
                    {
                        // notify sheet changed
                        documentManager.OnSheetChanged(this,
                            new ReportDefinitionChangedEventArgs(sheet, document,
                                ReportDefinitionChangeType.Apply,
                                locations.Values.Select(x => x.Location)));
                    }
                    TimingEventSource.Log.SubEventCompleted(EventType.ApplyReport, EventType.ApplyFireChangeEvent, string.Empty);
                    actionResult = new ActionResult(ActionEndState.Success);
                }
            }

            TimingEventSource.Log.EventCompleted(EventType.ApplyReport, string.Empty);
            return actionResult;
        }

        protected override Task<ActionResult> RevertInternalAsync()
        {
            // The snapshot is null when execution stopped before a sheet was obtained, in which
            // case only the results are cleared; the revert always reports success.
            snapshot?.Restore(documentManager, this);
            result.Clear();
            return Task.FromResult(ActionResult.Success);
        }

        /// <summary>
        /// For each location, finds its identity through the correlation key. If the location
        /// already has a part with criteria, merges the identity via UpdateCriteria; otherwise
        /// builds new criteria whose element set for input.Instance holds just that identity, and
        /// stores it as the location's part. Every location adds exactly one result entry.
        /// </summary>
        private void Apply(ReportSheetDefinition definition, Dictionary<Guid, CreateLocationResult> locations)
        {
            foreach (var location in locations)
            {
                var identityInfo = lookup[location.Key];
                ReportPart existingPart = definition.GetPart(location.Value.Location);
                ReportCriteria reportCriteria = null;
                if (existingPart?.Criteria != null)
                {
                    reportCriteria = existingPart.Criteria;
                    UpdateCriteria(reportCriteria, identityInfo);
                }
                else
                {
                    reportCriteria = new ReportCriteria();
                    var elementSet = reportCriteria.AddElementSet(input.Instance);
                    elementSet.AddElementIdentity(identityInfo.Identity);
                    definition.UpdateOrCreatePart(location.Value.Location, reportCriteria);
                }
                result.Add(new ApplyResultInfo{Criteria = reportCriteria, Location = location.Value.Location, GroupName = null});
            }
        }

        /// <summary>
        /// Works only on elements in the instance's set whose ElementType matches the new identity.
        /// Example: the set holds one element of type A and the new identity is type A. Replace
        /// swaps the old element for the new one, while NotReplacing or NoPrompting keeps both. If
        /// no type-A element exists, the identity is added whatever the response. For any other
        /// response with matches, the criteria are left as they were.
        /// </summary>
        private void UpdateCriteria(ReportCriteria criteria, EntityIdentityInfo newElementIdentity)
        {
            var elements = GetElements(criteria, newElementIdentity);
            if (elements.Any() && replaceResponse == ReplacePromptResponse.Replace)
            {
                // replace current elements
                criteria.Replace(input.Instance, elements, new[] { newElementIdentity.Identity });
            }
            else if (!elements.Any() || replaceResponse == ReplacePromptResponse.NotReplacing || replaceResponse == ReplacePromptResponse.NoPrompting)
            {
                // keep current elements an add new
                criteria.GetElementSet(input.Instance).AddElementIdentity(newElementIdentity.Identity);
            }
        }

        private async Task<Dictionary<Guid, CreateLocationResult>> CreateLocations(string bookName, Sheet sheet)
        {
            var locationArgumentsList = new List<CreateLocationArguments>();

            // Pairs Locations[i] with entityIdentityInfos[i] by index, so both must hold at least
            // TotalLocationCount entries.
            for (int i = 0; i < input.TotalLocationCount; i++)
            {
                // A fresh Guid per location serves as the correlation id that ties the created
                // location back to its identity in lookup.
                var guid = Guid.NewGuid();
                lookup.Add(guid, entityIdentityInfos[i]);
                locationArgumentsList.Add(new CreateLocationArguments(
                    LocationHelper.GetLocationInfo(bookName, sheet.Id, input.Locations[i]),
                    guid));
            }

            // With a count of zero the location manager is not called, and the empty dictionary
            // makes Apply do nothing.
            if (input.TotalLocationCount > 0)
            {
                var creationResult = await workbookClient.LocationManagerAsync.CreateLocationsAsync(locationArgumentsList)
                    .ConfigureAwait(false);
                // Keyed by CorrelationId, which matches the Guid stored in lookup for that
                // location.
                return creationResult.ToDictionary(
                    r => r.CorrelationId);
            }

            return new Dictionary<Guid, CreateLocationResult>();
        }

        private Dictionary<Guid, CreateLocationResult> CreateLocationLookupFromExistingLocations()
        {
            // Zip stops at the shorter sequence, so surplus identities or created locations are
            // ignored without error.
            var items = input.EntityIdentityInfoList.Zip(input.CreatedLocations, CreateLocationLookupItem);
            // Only the CreateLocationResult is kept; its CorrelationId is the same Guid as the
            // tuple's first item.
            return items.Select(r => r.Item2).ToDictionary(ci => ci.CorrelationId);
        }

        private (Guid, CreateLocationResult) CreateLocationLookupItem(EntityIdentityInfo entity, Location exitingLocation)
        {
            var guid = Guid.NewGuid();
            // Registers the identity under the new Guid so Apply can resolve it just as for
            // freshly created locations.
            lookup.Add(guid, entity);
            var locationResult = new CreateLocationResult(exitingLocation, guid);
            return (guid, locationResult);
        }

        private IEnumerable<ReportElementIdentity> GetElements(ReportCriteria criteria, EntityIdentityInfo lookupIdentity)
        {
            // Matching is by ElementType equality only, not by the full identity.
            return criteria.GetElementSet(input.Instance).ElementIdentities().Where(e => e.ElementType.Equals(lookupIdentity.Identity.ElementType));
        }
    }
}
