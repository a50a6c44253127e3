/*
 * Validates and applies a set of entity identities as report criteria to selected locations on the
 * active workbook's sheet. The constructor captures the active workbook, its document and a
 * hierarchy service. Every public entry point first turns the data, the locations, the report date
 * and the session into an ApplyActionInput. The Validate, CanApply and IsApplyAllowed paths only
 * run business rules over that input. Apply runs the rules, then the user prompts (cell,
 * hierarchy, group, replace), then builds and executes one action that updates the document model.
 * Unless elements were added to an existing group, it then writes element descriptions to the
 * grid, with timing events around each stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services.Validations.Apply;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Applies report criteria for the workbook that is active when the service is constructed;
    /// later calls keep working against that same workbook client and its document.
    /// </summary>
    public class ApplyReportCriteriaService : IApplyReportPartContent<IEnumerable<EntityIdentity>>
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;
        private readonly IApplyUserClient userClient;
        private readonly ApplicationSession applicationSession;
        private readonly IReportElementResultProvider reportElementResultProvider;
        /// <summary>
        /// Full workbook name read once at construction; it tags every timing event and is passed
        /// on when locations are rebuilt or aligned.
        /// </summary>
        private readonly string bookName;
        /// <summary>
        /// Document fetched once at construction and used by Validate and VerifyGroupApply, whereas
        /// Apply and IsApplyAllowed fetch the document again from the document manager.
        /// </summary>
        private readonly Document document;
        private readonly IReportHierarchyService reportHierarchyService;
        private readonly IApplicationSettings applicationSettings;

        /// <summary>
        /// Chains to the other constructor first, so workbookClient and applicationClient are
        /// already set when the hierarchy service is chosen; a supplied service replaces the
        /// default one that constructor built, and null keeps an equivalent default.
        /// </summary>
        public ApplyReportCriteriaService(
            ISpreadsheetApplicationClient applicationClient, 
            DocumentManager documentManager, 
            IApplyUserClient userClient,
            ApplicationSession applicationSession,
            IReportElementResultProvider reportElementResultProvider,
            IReportHierarchyService reportHierarchyService)
            :this(applicationClient, documentManager, userClient, applicationSession, reportElementResultProvider)
        {
            this.reportHierarchyService = 
                reportHierarchyService
                ?? new ReportHierarchyService(
                    this.documentManager,
                    this.workbookClient.LocationManager,
                    this.applicationClient.SettingsProvider);
        }

        /// <summary>
        /// Null arguments throw ArgumentNullException, and an application with no active workbook
        /// throws InvalidOperationException; the workbook client must be resolved before the book
        /// name, the document and the hierarchy service, because all three are derived from it.
        /// </summary>
        public ApplyReportCriteriaService(
            ISpreadsheetApplicationClient applicationClient,
            DocumentManager documentManager,
            IApplyUserClient userClient,
            ApplicationSession applicationSession,
            IReportElementResultProvider reportElementResultProvider)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.reportElementResultProvider = reportElementResultProvider ?? throw new ArgumentNullException(nameof(reportElementResultProvider));

            this.workbookClient = this.applicationClient.GetActiveWorkbookClient() ?? throw new InvalidOperationException("workbookClient cannot be assigned to a null value");
            bookName = this.workbookClient.FullName;
            this.document = this.documentManager.GetDocument(this.workbookClient);

            this.reportHierarchyService = new ReportHierarchyService(
                    this.documentManager,
                    this.workbookClient.LocationManager,
                    this.applicationClient.SettingsProvider);

            this.applicationSettings = this.applicationClient.ApplicationSettings;
        }

        /// <summary>
        /// Delegates with no data to apply, so the outcome rests on the same empty-data check as
        /// the two-argument overload.
        /// </summary>
        public bool CanApply(IEnumerable<ILocationInfo> locations)
        {
            return CanApply(locations, null);
        }

        public bool CanApply(IEnumerable<ILocationInfo> locations, IEnumerable<EntityIdentity> dataToApply)
        {
            // Empty data is rejected before any session lookup or rule evaluation takes place.
            if (dataToApply.IsNullOrEmpty())
            {
                return false;
            }

            return Validate(locations, dataToApply).IsValid;
        }

        /// <summary>
        /// Builds the same input Apply would build, then runs the full rule list without prompting
        /// or changing anything; the session is dereferenced directly here, unlike IsApplyAllowed,
        /// which checks it first.
        /// </summary>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations, IEnumerable<EntityIdentity> dataToApply)
        {
            DataSession dataSession = applicationSession.GetDataSession(workbookClient.Identity);
            var reportDate = ApplyReportPartContentHelper.GetValidReportDate(documentManager, dataSession, applicationClient);
            var dateIsRelativeByDefault = ApplyReportPartContentHelper.AreDatesRelativeByDefault(document, dataSession.DataInstance.DataAdapterId);
            // Locations are materialised with ToList before being handed to the input builder.
            var input = ApplyExtensions.ToApplyActionInput(
                dataToApply,
                locations.ToList(),
                this.applicationClient,
                reportDate,
                dateIsRelativeByDefault,
                dataSession,
                this.reportElementResultProvider);

            // Returns the first failing rule's result, or a valid result with an empty message.
            return ValidateInternal(input, document, workbookClient);
        }

        /// <summary>
        /// Validates the locations with no data to apply.
        /// </summary>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations)
        {
            return Validate(locations, null);
        }

        /// <summary>
        /// A narrower check than Validate: it needs non-empty data and a session that has data, and
        /// then it evaluates only the tree item selection rule.
        /// </summary>
        public bool IsApplyAllowed(IEnumerable<ILocationInfo> locations, IEnumerable<EntityIdentity> dataToApply)
        {
            if (dataToApply.IsNullOrEmpty())
            {
                return false;
            }

            DataSession session = applicationSession.GetDataSession(workbookClient.Identity);

            // The null-conditional comparison with true makes both a missing session and a session
            // without data return false.
            if(session?.HasData != true)
            {
                return false;
            }

            // The local document shadows the field and is fetched fresh from the document manager.
            var document = documentManager.GetDocument(workbookClient);
            var reportDate = ApplyReportPartContentHelper.GetValidReportDate(documentManager, session, applicationClient);
            var dateIsRelativeByDefault = ApplyReportPartContentHelper.AreDatesRelativeByDefault(document, session.DataInstance.DataAdapterId);
            var input = ApplyExtensions.ToApplyActionInput(
                dataToApply,
                locations,
                this.applicationClient,
                reportDate,
                dateIsRelativeByDefault,
                session,
                this.reportElementResultProvider);

            return new TreeItemSelectionRule(input).IsValid().IsValid;
        }

        /// <summary>
        /// Returns true only when every rule passes, no prompt is cancelled and the chosen action
        /// ends in Success. Each early return yields false, and the finally block still records
        /// EventCompleted, although the open sub-event's completion is not logged on those paths.
        /// </summary>
        public bool Apply(IEnumerable<ILocationInfo> locations, IEnumerable<EntityIdentity> dataToApply)
        {
            try
            {
                TimingEventSource.Log.EventStarted(EventType.ApplyReportCriteria, bookName);

                DataSession dataSession = applicationSession.GetDataSession(workbookClient.Identity);
                var document = documentManager.GetDocument(workbookClient);

                var reportDate = ApplyReportPartContentHelper.GetValidReportDate(documentManager, dataSession, applicationClient);
                var dateIsRelativeByDefault = ApplyReportPartContentHelper.AreDatesRelativeByDefault(document, dataSession.DataInstance.DataAdapterId);
                TimingEventSource.Log.SubEventStarted(EventType.ApplyReportCriteria, EventType.ApplyReport_PopulateApplyActionInput, bookName);
                var input = ApplyExtensions.ToApplyActionInput(
                    dataToApply,
                    locations,
                    this.applicationClient,
                    reportDate,
                    dateIsRelativeByDefault,
                    dataSession,
                    this.reportElementResultProvider);

                TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportCriteria, EventType.ApplyReport_PopulateApplyActionInput, bookName);
                // Row and column limits for the rules are taken from the currently active
                // worksheet.
                var worksheetClient = workbookClient.GetActiveWorksheetClient();

                TimingEventSource.Log.SubEventStarted(EventType.ApplyReportCriteria, EventType.ApplyReport_ValidateApply, bookName);

                // The rules are evaluated in order, and the first one that fails shows its message
                // to the user and stops the apply.
                if (!WarnForFailedBusinessRule(RetrieveRules(document, input, workbookClient.CountOfSheetsSelected, worksheetClient.LastUsedRow, worksheetClient.LastUsedColumn, worksheetClient.MaximumNumberOfRows, worksheetClient.MaximumNumberOfColumns)))
                {
                    return false;
                }

                // now we know at least one element can get a report group, update the locations to be suitable for the group element
                input.AlignElementsAndLocations(bookName);

                // Runs after AlignElementsAndLocations, so the multiple-group check sees the
                // aligned locations.
                if (!WarnForFailedBusinessRule(RetrieveGeneralGroupApplyRules(document, input)))
                {
                    return false;
                }

                TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportCriteria, EventType.ApplyReport_ValidateApply, bookName);

                TimingEventSource.Log.SubEventStarted(EventType.ApplyReportCriteria, EventType.ApplyReport_PreActionValidation, bookName);

                // May replace a single cell location with a row or column location that the user
                // picks, mutating input.Locations for every later step.
                if (!CheckForCellApply(input, bookName))
                {
                    return false;
                }

                // Gives the user a chance to remove an existing hierarchy at the locations; a
                // false result cancels the apply.
                if (!ApplyReportPartContentHelper.ConditionallyPromptAndRemoveHierarchy(
                        worksheetClient,
                        applicationClient.DialogClient,
                        reportHierarchyService,
                        input.Locations,
                        workbookClient.LocationManager,
                        document))
                {
                    return false;
                }

            // The group lookup uses only the first location, and it runs after the cell prompt, so
            // a location converted to a row or column is the one inspected.
            ReportGroupInfo groupInfo = GetGroupInfo(workbookClient.FullName, document, worksheetClient.GetSheetId(), input.Locations[0]);
                // May execute a group removal at once, or record on groupInfo that elements go
                // into the existing group.
                if(!VerifyGroupApply(workbookClient, input, groupInfo))
                {
                    return false;
                }

                // Cancel aborts the apply; any other response is passed to the action so that it
                // can remove or keep existing elements.
                var replaceResponse = ReplaceOrAppendExistingElements(input, groupInfo, document, bookName, worksheetClient);
                if(replaceResponse == ReplacePromptResponse.Cancel)
                {
                    return false;
                }

                TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportCriteria, EventType.ApplyReport_PreActionValidation, bookName);
                return UpdateDocumentModelAndGrid(workbookClient, worksheetClient, dataSession, input, groupInfo, replaceResponse) == ActionResult.Success;
            }
            finally
            {
                TimingEventSource.Log.EventCompleted(EventType.ApplyReportCriteria, bookName);
            }
        }

        /// <summary>
        /// Allow for user negation of break/apply choice.
        /// </summary>
        /// <returns>false if validations fail or the user chose not to break/apply. Otherwise, true. Potentially modifies groupInfo as a side effect.</returns>
        private bool VerifyGroupApply(
            IWorkbookClient workbookClient,
            ApplyActionInput input, 
            ReportGroupInfo groupInfo)
        {
            // Without an existing group at the location, no prompt is shown and the method returns
            // true.
            if (groupInfo.HasReportGroup)
            {
                // The user's answer is stored on groupInfo, which later steps in Apply read.
                groupInfo.BreakGroupPromptResponse = userClient.ShouldBreakExistingGroup(workbookClient);
                switch (groupInfo.BreakGroupPromptResponse)
                {
                    case BreakGroupPromptResponse.Yes:                        
                        // The removal is executed here, before the replace prompt in Apply, and is
                        // not tied to the final action.
                        IAction removeGroup = new RemoveReportGroupsAction(documentManager, document, new[] { groupInfo });
                        removeGroup.Execute();
                        break;
                    case BreakGroupPromptResponse.ApplyToExisting:
                        // Applying into the existing group requires the three group-apply rules to
                        // pass, and a failing rule shows its message.
                        if (!WarnForFailedBusinessRule(RetrieveApplyToGroupRules(input, groupInfo.Group)))
                        {
                            return false;
                        }
                        break;
                    // Any other answer, such as a cancel, stops the apply.
                    default:
                        return false;
                }
            }

            return true;
        }

        /// <param name="replaceResponse">Indicates whether existing elements should be removed from the target report part.</param>
        private ActionResult UpdateDocumentModelAndGrid(
            IWorkbookClient workbookClient, 
            IWorksheetClient worksheetClient,
            DataSession dataSession,
            ApplyActionInput input,
            ReportGroupInfo groupInfo,
            ReplacePromptResponse replaceResponse)
        {
            // Set when elements are added to an existing group; in that case no grid content is
            // written afterwards.
            bool elementApply = false;

            TimingEventSource.Log.SubEventStarted(EventType.ApplyReportCriteria, EventType.ApplyReport_DocumentModel, bookName);
            IAction action;

            // Group elements take precedence whatever groupInfo says. Otherwise the location count
            // picks between the multiple-location and single-location paths, and ApplyToGroup
            // redirects either one to the group action. For example, two locations, no group
            // elements and no group give ApplyMultipleLocationAction.
            if (input.GroupElementCount > 0)
            {
                action = new ApplyGroupElementAction(workbookClient, documentManager, input, new ReportInstanceInfo(dataSession.DataInstance), applicationSettings);
            }
            else if (input.TotalLocationCount > 1)
            {
                if (groupInfo.ApplyToGroup)
                {
                    // Only the identities are passed, so the group action works from the group and
                    // the instance rather than from the input's locations.
                    action = new ApplyElementsToReportGroupAction(
                           workbookClient, 
                           documentManager, 
                           worksheetClient,
                           groupInfo.Group,
                           input.EntityIdentityInfoList.Select(x => x.Identity),
                           input.Instance,
                           replaceResponse);
                    elementApply = true;
                }
                else
                {
                    action = new ApplyMultipleLocationAction(workbookClient, documentManager, input, new ReportInstanceInfo(dataSession.DataInstance), replaceResponse, applicationSettings);
                }
            }
            else
            {
                if (groupInfo.ApplyToGroup)
                {
                    action = new ApplyElementsToReportGroupAction(
                           workbookClient, 
                           documentManager, 
                           worksheetClient,
                           groupInfo.Group,
                           input.EntityIdentityInfoList.Select(x => x.Identity),
                           input.Instance,
                           replaceResponse);
                    elementApply = true;
                }
                else
                {
                    // Only the first location is used on this path.
                    action = new ApplySingleLocationAction(
                        workbookClient, 
                        documentManager, 
                        input.Locations[0],
                        input.EntityIdentityInfoList,
                        input.ReportDate,
                        input.Instance,
                        replaceResponse,
                        applicationSettings);
                }
            }

            ActionResult result = action.Execute();
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportCriteria, EventType.ApplyReport_DocumentModel, bookName);

            TimingEventSource.Log.SubEventStarted(EventType.ApplyReportCriteria, EventType.ApplyReport_ContentGeneration, bookName);
           
            // Grid content is written only when the action completed and it was not a group
            // element apply. The explicit cast to IApplyResult requires each of the other action
            // types to implement it, and a cast to a type the object does not implement throws
            // InvalidCastException.
            if (result.EndState == ActionEndState.Completed && !elementApply)
            {
                DisplayContentToGridSurface(input, input.ReportDate, ((IApplyResult)action).Result, workbookClient, dataSession);
            }

            TimingEventSource.Log.SubEventCompleted(EventType.ApplyReportCriteria, EventType.ApplyReport_ContentGeneration, bookName);
            return result;
        }
            
        /// <summary>
        /// True when any applied identity has the same element type as the group's primary element.
        /// The primary type is taken from the first element of the first primary set, so both must
        /// be non-empty or First throws InvalidOperationException.
        /// </summary>
        private static bool DoesAnyAppliedElementHaveSameTypeAsPrimaryElements(
            ReportGroup group, 
            IEnumerable<EntityIdentityInfo> entityIdentityInfoList)
        {
            ReportElementType primaryElementType = group.PrimaryElementSets.First().First().ElementType;
            HashSet<ReportElementType> elementTypes = new HashSet<ReportElementType>(entityIdentityInfoList.Select(i => i.Identity.ElementType));
            return elementTypes.Contains(primaryElementType);
        }

        /// <summary>
        /// Resolves group information for one location through the workbook's location manager.
        /// </summary>
        private ReportGroupInfo GetGroupInfo(string bookName, Document document, Guid sheetKey, ILocationInfo locationinfo)
        {
            return ReportGroupInfo.GetReportGroupInfo(workbookClient.LocationManager, bookName, document, sheetKey, locationinfo);
        }

        /// <summary>
        /// Gets or creates the reporting document for the report date and the session's instance,
        /// then builds cell descriptions for the applied elements. It writes them with screen
        /// updates suspended, and the group element count is passed so that the grid update can
        /// tell group applies apart.
        /// </summary>
        private void DisplayContentToGridSurface(
            ApplyActionInput input, 
            DateTime reportDate, 
            IEnumerable<ApplyResultInfo> elements, 
            IWorkbookClient workbookClient, 
            DataSession dataSession)
        {
            Document reportDocument = documentManager.GetOrCreateReportingDocument(workbookClient, reportDate, new ReportInstanceInfo(dataSession.DataInstance), this.applicationSettings);
            
            ContentService contentService = new ContentService(dataSession, reportDocument);
            var cellValues = contentService.GetDescription(elements);

            applicationClient.ExecuteWithoutScreenUpdates(() =>
            {
                ApplyReportPartContentHelper.UpdateGridSurface(input.GroupElementCount, cellValues, elements, workbookClient);
            });
        }

        /// <summary>
        /// Rules are evaluated lazily in sequence, and any rules after the first failure are never
        /// evaluated. An empty rule set returns true.
        /// </summary>
        private bool WarnForFailedBusinessRule(IEnumerable<IBusinessRule> rules)
        {
            foreach (var rule in rules)
            {
                RuleResult result = rule.IsValid();
                if (!result.IsValid)
                {
                    userClient.ShowMessage(result.ErrorMessage);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks that must all pass before elements are added to an existing report group.
        /// </summary>
        private static IBusinessRule[] RetrieveApplyToGroupRules(ApplyActionInput input, ReportGroup reportGroup)
        {
            return new IBusinessRule[]
            {
                new GroupApplyAccountGroupRule(input),
                new GroupApplyMemberExistsRule(input, reportGroup),
                new GroupApplyMultiplePerCoordinateRule(input)
            };
        }

        /// <summary>
        /// Rejects an apply whose aligned locations span more than one report group, as the rule's
        /// name and its arguments indicate.
        /// </summary>
        private IBusinessRule[] RetrieveGeneralGroupApplyRules(Document document, ApplyActionInput input)
        {
            return new IBusinessRule[]
            {
                new MultipleGroupSelectionRule(workbookClient.LocationManager, input.Locations, document)
            };
        }

        /// <summary>
        /// Order matters because callers stop at the first failure, so the message shown comes from
        /// the earliest failing rule in this list. The limits rule receives whether any group
        /// element is present and the number of identities being applied.
        /// </summary>
        private IBusinessRule[] RetrieveRules(Document document, ApplyActionInput input, int selectedSheetsCount, int lastUsedRow, int lastUsedColumn, int maxRows, int maxColumns)
        {
            return new IBusinessRule[]
            {
                new TreeItemSelectionRule(input), 
                new LocationSelectionRule(input.Locations),
                new MultipleSheetSelectionRule(selectedSheetsCount), 
                new GroupElementRule(input), 
                new LocationTypeValidationRule(input.Locations),
                new ApplyCompatibilityRule(workbookClient.LocationManager, input.Locations, document, true),
                new CellSelectionRule(input),
                new RowOrColumnLimitsExceededRule(input.Locations, input.GroupElementCount >= 1, input.EntityIdentityInfoList.Count, lastUsedRow, lastUsedColumn, maxRows, maxColumns)
            };
        }
        
        /// <summary>
        /// Mirrors WarnForFailedBusinessRule without showing a message, returning the failing
        /// result itself. The ValidateApply timing event is completed only on the success path.
        /// </summary>
        private RuleResult ValidateInternal(ApplyActionInput input, Document document, IWorkbookClient workbookClient)
        {
            TimingEventSource.Log.EventStarted(EventType.ApplyReport_ValidateApply, bookName);

            var worksheetClient = workbookClient.GetActiveWorksheetClient();

            foreach (var rule in RetrieveRules(document, input, workbookClient.CountOfSheetsSelected, worksheetClient.LastUsedRow, worksheetClient.LastUsedColumn, worksheetClient.MaximumNumberOfRows, worksheetClient.MaximumNumberOfColumns))
            {
                RuleResult ruleResult = rule.IsValid();
                if (!ruleResult.IsValid)
                {
                    return ruleResult;
                }
            }

            TimingEventSource.Log.EventCompleted(EventType.ApplyReport_ValidateApply, bookName);
            return new RuleResult { IsValid = true, ErrorMessage = string.Empty };
        }

        /// <summary>
        /// With no locations it returns false. A prompt appears only when the first location
        /// resolves to a cell with a positive row and column. Otherwise the method returns true
        /// without asking.
        /// </summary>
        private bool CheckForCellApply(ApplyActionInput input, string bookName)
        {
            var checkStatus = true;

            if (input.TotalLocationCount == 0)
            {
                return false;
            }

            var location = input.Locations.First();
            CellAddress cell = LocationHelper.GetCellAddress(location);
            if (cell.Row > 0 && cell.Column > 0)
            {
                // For one cell, the user chooses between keeping the cell and widening it to its
                // row or column. For example, a cell at row 5, column 3 with ColumnReference
                // chosen becomes a single column reference for column 3 on the same sheet.
                if (input.TotalLocationCount == 1)
                {
                    var sheet = LocationHelper.GetSheetInfo(location);

                    LocationType userSelection = userClient.WarnAboutApplyingToSingleCell();
                    switch (userSelection)
                    {
                        case LocationType.CellReference:
                            break;
                        case LocationType.ColumnReference:
                            var columnLoc = new ColumnLocationInfo(cell.Column, sheet, bookName);
                            ILocationInfo columnLocationInfo = new CellReferenceLocationInfo(columnLoc);
                            input.Locations.Clear();
                            input.Locations.Add(columnLocationInfo);
                            break;
                        case LocationType.RowReference:
                            var rowLoc = new RowLocationInfo(cell.Row, sheet, bookName);
                            ILocationInfo rowLocationInfo = new CellReferenceLocationInfo(rowLoc);
                            input.Locations.Clear();
                            input.Locations.Add(rowLocationInfo);
                            break;
                        // Any other choice, such as a dismissed prompt, cancels the apply.
                        default:
                            checkStatus = false;
                            break;
                    }
                }
                else
                {
                    // For several cells, the user can only confirm or cancel.
                    checkStatus = userClient.WarnAboutApplyingToMultipleCells();
                }
            }

            return checkStatus;
        }

        /// <summary>
        /// Decides whether existing elements at the target are replaced or kept, prompting the user
        /// only when the group rule below does not already settle it.
        /// </summary>
        private ReplacePromptResponse ReplaceOrAppendExistingElements(
            ApplyActionInput input,
            ReportGroupInfo groupInfo,
            Document document,
            string bookName,
            IWorksheetClient sheetClient)
        {
            // When applying into a group and an applied identity shares the group's primary
            // element type, replacement is forced without a prompt.
            if (groupInfo.ApplyToGroup && DoesAnyAppliedElementHaveSameTypeAsPrimaryElements(groupInfo.Group, input.EntityIdentityInfoList))
            {
                return ReplacePromptResponse.YesReplace;
            }

            // The findings decide how the replace prompt is worded; a cardinality conflict carries
            // the name of the element type involved.
            var (replaceableElementsFound, cardinalityConflict, conflictingElementName) = FindReplaceableElementsAndTypes(this.workbookClient.LocationManager, input, document, bookName, sheetClient);
            return userClient.ShouldReplaceExistingElements(input.Locations, replaceableElementsFound, cardinalityConflict, conflictingElementName);
        }

        /// <summary>
        /// Returns all false and an empty name when there is no sheet client, no location, an empty
        /// sheet id, or no sheet in the document for that id. Otherwise it dispatches on the
        /// location count.
        /// </summary>
        private (bool replaceableElementsFound, bool cardinalityConflict, string conflictingElementName) FindReplaceableElementsAndTypes(ILocationManager locationManager, ApplyActionInput input, Document document, string bookName, IWorksheetClient sheetClient)
        {
            if (sheetClient is null || input.TotalLocationCount == 0)
            {
                return (replaceableElementsFound: false, cardinalityConflict: false, conflictingElementName: string.Empty);
            }
            var replaceableElementsFound = false;
            var cardinalityConflict = false;
            var conflictingElementName = string.Empty;

            Guid sheetKey = sheetClient.GetSheetId();
            if (sheetKey != Guid.Empty)
            {
                var sheet = document.GetSheet(sheetKey);
                if (sheet != null)
                {
                    var definition = sheet.GetDefinition<ReportSheetDefinition>();
                    if (input.TotalLocationCount > 1)
                    {
                        (replaceableElementsFound, cardinalityConflict, conflictingElementName) = FindForMultipleLocations(locationManager, input, definition);
                    }
                    else
                    {
                        (replaceableElementsFound, cardinalityConflict, conflictingElementName) = FindForSingleLocation(input, bookName, sheet, definition);
                    }
                }
            }


            return (replaceableElementsFound, cardinalityConflict, conflictingElementName);
        }

        /// <summary>
        /// Reports whether any location's criteria already hold a non-injected element of the
        /// applied type, and stops at the first one whose identity forbids multiples per
        /// coordinate.
        /// </summary>
        private static (bool replaceableElementsFound, bool cardinalityConflict, string conflictingElementName) FindForMultipleLocations(ILocationManager locationManager, ApplyActionInput input, ReportSheetDefinition definition)
        {
            var replaceableElementsFound = false;
            var cardinalityConflict = false;
            var conflictingElementName = string.Empty;

            // Get the locations for each locationinfo
            var locations = input.EntityIdentityInfoList.Zip(locationManager.GetLocations(input.Locations), (e, l) => (e, l));
            // Zip pairs the i-th identity with the i-th resolved location and stops at the shorter
            // sequence, so unmatched identities or locations are never inspected.
            foreach (var (lookupIdentity, lookupLoc) in locations)
            {
                ReportPart reportPart = definition.GetPart(lookupLoc);
                // Parts that are missing, or whose content is not ReportCriteria, are skipped.
                if (reportPart?.Content is ReportCriteria bpContent)
                {
                    var entity = bpContent.GetElementSet(input.Instance).ElementIdentities().FirstOrDefault(e => e.ElementType.Equals(lookupIdentity.Identity.ElementType));

                    // Injected identities do not count as existing elements. For example, an
                    // existing non-injected element of type X under an identity of type X counts
                    // as found.
                    var found = entity is { } && (!(entity is InjectedElementIdentity));
                    replaceableElementsFound = replaceableElementsFound || found;

                    // A found element combined with an identity that prevents multiples is a
                    // conflict, and the search ends there with that type's name.
                    if (found && lookupIdentity.PreventMultiplePerCoordinate)
                    {
                        cardinalityConflict = true;
                        conflictingElementName = lookupIdentity.Identity.ElementType.Name;
                        break; // no need to check further
                    }
                }
            }

            return (replaceableElementsFound, cardinalityConflict, conflictingElementName);
        }

        /// <summary>
        /// For one location, checks the part at the first location's cell for existing elements of
        /// each applied type until the first conflict.
        /// </summary>
        private (bool replaceableElementsFound, bool cardinalityConflict, string conflictingElementName) FindForSingleLocation(ApplyActionInput input, string bookName, Sheet sheet, ReportSheetDefinition definition)
        {
            var replaceableElementsFound = false;
            var cardinalityConflict = false;
            var conflictingElementName = string.Empty;
            // if only one element and one location, only prompt if there are existing report elements.

            if (input.IsReportGroupApplySubAction)
            {
                // A report group sub-action never reports existing elements, so this returns all
                // false without looking.
                return (replaceableElementsFound, cardinalityConflict, conflictingElementName);
            }
            // The target part is found by rebuilding a location from the first location's row and
            // column on this sheet.
            CellAddress cell = LocationHelper.GetCellAddress(input.Locations.First());
            var location = LocationHelper.GetLocation(workbookClient.LocationManager, bookName, sheet.Id, cell.Row, cell.Column);
            ReportPart reportPart = definition.GetPart(location);
            if (reportPart?.Content is ReportCriteria bpContent)
            {
                foreach (var lookupIdentity in input.EntityIdentityInfoList)
                {
                    // The scan stops at the first group identity, so no identity after it is
                    // checked.
                    if (lookupIdentity.IsGroup)
                    {
                        break;
                    }
                    var entity = bpContent.GetElementIdentities(input.Instance).FirstOrDefault(ei => ei.ElementType.Equals(lookupIdentity.Identity.ElementType));

                    // Here found means the match is injected, so an element is replaceable only
                    // when it exists and is not injected.
                    var found = entity is InjectedElementIdentity;
                    if (entity is { } && (!found))
                    {
                        replaceableElementsFound = true;
                        // An existing element for an identity that prevents multiples is a
                        // conflict, and the scan ends with that type's name.
                        if (lookupIdentity.PreventMultiplePerCoordinate)
                        {
                            cardinalityConflict = true;
                            conflictingElementName = lookupIdentity.Identity.ElementType.Name;
                            break;
                        }
                    }
                }
            }

            return (replaceableElementsFound, cardinalityConflict, conflictingElementName);
        }
    }
}
