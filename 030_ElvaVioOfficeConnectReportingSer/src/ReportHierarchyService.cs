/*
 * Drives expand, collapse, keep-only, remove-only and hierarchy-update operations on report sheets
 * by mapping spreadsheet selections to report parts and their locations. Public entry points
 * validate arguments and gate the operation through lazily built business rules: elements
 * updating, refresh in progress, selection shape, and hierarchy membership or expandability. They
 * then run a document action such as CollapseReportPartAction, ExpandReportPartAction,
 * RemoveReportPartsAction or UpdateReportPartHierarchiesAction against the shared DocumentManager
 * and ILocationManager. Before hierarchy work, locations are brought up to date through
 * UpdateLocationsService, and report dates are resolved through the session's calendar manager.
 * Results reach the grid as ContentService descriptions, followed by reselection and an optional
 * refresh.
 */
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
using IExpansionFilter = ElvaVio.OfficeConnect.Reporting.DocumentModel.IExpansionFilter;
using SheetScope = ElvaVio.OfficeConnect.Reporting.DocumentModel.SheetScope;
using ElvaVio.OfficeConnect.Reporting.Services.Properties;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Provides report hierarchy services.
    /// </summary>
    public class ReportHierarchyService : IReportHierarchyService
    {
        /// <summary>
        /// Shared with every document action this service creates. It also resolves documents and
        /// report document definitions, and it raises the sheet-changed notifications after
        /// keep-only and remove-only.
        /// </summary>
        private readonly DocumentManager documentManager;
        /// <summary>
        /// Turns ILocationInfo values into Location objects. After actions that change a sheet,
        /// locations are fetched again through it, so later selection and refresh calls work on the
        /// manager's current object rather than one captured earlier.
        /// </summary>
        private readonly ILocationManager locationManager;
        /// <summary>
        /// Set only by the four-argument constructor. Otherwise it stays null and is passed
        /// unchanged to UpdateReportPartHierarchiesAction.
        /// </summary>
        private readonly IExpansionFilter expansionFilter;
        /// <summary>
        /// Supplies the maximum expansion count for static expands and is handed on to the
        /// hierarchy update action.
        /// </summary>
        private readonly ISettingsProvider settingsProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportHierarchyService"/> class.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="settingsProvider">The settings provider.</param>
        public ReportHierarchyService(DocumentManager documentManager, ILocationManager locationManager, ISettingsProvider settingsProvider)
        {
            // Each of the three required dependencies throws ArgumentNullException when null.
            // expansionFilter is handled by the other constructor.
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
            this.settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportHierarchyService"/> class.
        /// </summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="locationManager">The location manager.</param>
        /// <param name="settingsProvider">The settings provider.</param>
        /// <param name="expansionFilter">The expansion filter.</param>
        public ReportHierarchyService(DocumentManager documentManager, ILocationManager locationManager, ISettingsProvider settingsProvider, IExpansionFilter expansionFilter)
            : this(documentManager, locationManager, settingsProvider)
        {
            // No null check is made here, so a null filter is stored as given.
            this.expansionFilter = expansionFilter;
        }

        /// <summary>
        /// Runs the business rules determining whether the selected location can be collapsed.
        /// </summary>
        public RuleResult CanCollapse(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo)
        {
            // Only session, refreshRunner and workbookClient are checked here. reportSheet and
            // locationsInfo go straight to the rules, which judge them: LocationSelectionRule
            // counts a null selection as zero locations, and SelectionExpandedRule treats a null
            // sheet as not expanded.
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (refreshRunner == null)
            {
                throw new ArgumentNullException("refreshRunner");
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            // GetCanCollapseRules is an iterator, so each rule object is constructed only when Run
            // enumerates up to it, not all at once here.
            IEnumerable<IBusinessRule> rules = GetCanCollapseRules(session, refreshRunner, workbookClient, reportSheet, locationsInfo);

            return rules.Run();
        }

        /// <summary>
        /// Determines if a call to <see cref="KeepOnly(ISpreadsheetApplicationClient, DataSession, IRefreshRunner, IWorkbookClient, Document, Sheet, IWorksheetClient, IEnumerable(ILocationInfo))" />
        /// with the given locations info should be allowed.
        /// </summary>
        /// <param name="session">The data manager and calendar information interacting with the server.</param>
        /// <param name="refreshRunner">A service to find and run refresh jobs.</param>
        /// <param name="workbookClient">A client to document-level spreadsheet operations.</param>
        /// <param name="sheetDefinition">The report sheet definition.</param>
        /// <param name="locationsInfo">The locations to keep only.</param>
        /// <returns>A boolean indicating whether the locations to keep only.</returns>
        public RuleResult CanKeepOnly(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition sheetDefinition, IEnumerable<ILocationInfo> locationsInfo)
        {
            // Resolves the infos to Location objects through the location manager, then defers to
            // the static overload, which does the argument checks.
            return CanKeepOnly(session, refreshRunner, workbookClient, sheetDefinition, locationManager.GetLocations(locationsInfo));
        }

        /// <summary>
        /// Determines if a call to <see cref="KeepOnly(ISpreadsheetApplicationClient, DataSession, IRefreshRunner, IWorkbookClient, Document, Sheet, IWorksheetClient, IEnumerable(Location))" />
        /// with the given locations should be allowed.
        /// </summary>
        /// <param name="session">The data manager and calendar information interacting with the server.</param>
        /// <param name="refreshRunner">A service to find and run refresh jobs.</param>
        /// <param name="workbookClient">A client to document-level spreadsheet operations.</param>
        /// <param name="sheetDefinition">The report sheet definition.</param>
        /// <param name="locations">The locations to keep only.</param>
        /// <returns>A boolean indicating whether the locations to keep only.</returns>
        public static RuleResult CanKeepOnly(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition sheetDefinition, IEnumerable<Location> locations)
        {
            // Static and independent of instance state, so eligibility can be tested without a
            // service instance. A null or empty location set throws here instead of reaching the
            // rules.
            GeneralUtility.CheckNotNull(session, "session");
            GeneralUtility.CheckNotNull(refreshRunner, "refreshRunner");
            GeneralUtility.CheckNotNull(workbookClient, "workbookClient");
            GeneralUtility.CheckNotNull(sheetDefinition, "sheetDefinition");
            GeneralUtility.CheckNotNullOrEmpty(locations, "locations");

            // Keep-only and remove-only share one rule set. Only the two messages shown while
            // elements are updating or a refresh is running differ between them.
            return CanKeepOrRemoveOnly(session, refreshRunner, workbookClient, sheetDefinition, locations, Resources.KeepOnlyUpdatingElementsMessage, Resources.KeepOnlyRefreshingReportMessage);
        }

        /// <summary>
        /// Determines if a call to <see cref="RemoveOnly(ISpreadsheetApplicationClient, DataSession, IRefreshRunner, IWorkbookClient, Document, Sheet, IWorksheetClient, IEnumerable(ILocationInfo))" />
        /// with the given locations info should be allowed.
        /// </summary>
        /// <param name="session">The data manager and calendar information interacting with the server.</param>
        /// <param name="refreshRunner">A service to find and run refresh jobs.</param>
        /// <param name="workbookClient">A client to document-level spreadsheet operations.</param>
        /// <param name="sheetDefinition">The report sheet definition.</param>
        /// <param name="locations">The locations to remove.</param>
        /// <returns>A boolean indicating whether the locations can be removed.</returns>
        public RuleResult CanRemoveOnly(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition sheetDefinition, IEnumerable<ILocationInfo> locations)
        {
            // Same conversion as the keep-only overload: the infos become Location objects and the
            // static overload validates and runs the rules.
            return CanRemoveOnly(session, refreshRunner, workbookClient, sheetDefinition, locationManager.GetLocations(locations));
        }

        /// <summary>
        /// Determines if a call to <see cref="RemoveOnly(ISpreadsheetApplicationClient, DataSession, IRefreshRunner, IWorkbookClient, Document, Sheet, IWorksheetClient, IEnumerable(Location))" />
        /// with the given locations should be allowed.
        /// </summary>
        /// <param name="session">The data manager and calendar information interacting with the server.</param>
        /// <param name="refreshRunner">A service to find and run refresh jobs.</param>
        /// <param name="workbookClient">A client to document-level spreadsheet operations.</param>
        /// <param name="sheetDefinition">The report sheet definition.</param>
        /// <param name="locations">The locations to remove.</param>
        /// <returns>A boolean indicating whether the locations can be removed.</returns>
        public static RuleResult CanRemoveOnly(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition sheetDefinition, IEnumerable<Location> locations)
        {
            GeneralUtility.CheckNotNull(session, "session");
            GeneralUtility.CheckNotNull(refreshRunner, "refreshRunner");
            GeneralUtility.CheckNotNull(workbookClient, "workbookClient");
            GeneralUtility.CheckNotNull(sheetDefinition, "sheetDefinition");
            GeneralUtility.CheckNotNullOrEmpty(locations, "locations");

            // Runs the same three rules as CanKeepOnly, with the remove-only wording for the
            // updating and refreshing messages.
            return CanKeepOrRemoveOnly(session, refreshRunner, workbookClient, sheetDefinition, locations, Resources.RemoveOnlyUpdatingElementsMessage, Resources.RemoveOnlyRefreshingReportMessage);
        }

        /// <summary>
        /// Runs a business rule returning a string of localized comments as to why the selection
        /// can't be expanded or null if expand selection is enabled.
        /// </summary>
        /// <returns>A boolean indicating whether the session can expand the specified elements at the specified location.</returns>
        public RuleResult CanExpand(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (refreshRunner == null)
            {
                throw new ArgumentNullException("refreshRunner");
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            // The report date is resolved once here and passed to the expandable-elements rule.
            // Calendar elements are therefore judged against the same valid report date that
            // Expand later uses to build its candidate list.
            DateTime reportDate = GetReportDate(documentManager, workbookClient, session);
            IEnumerable<IBusinessRule> rules = GetCanExpandRules(session, refreshRunner, workbookClient, reportSheet, locationsInfo, reportDate);

            return rules.Run();
        }

        /// <summary>
        /// Collapses the specified location.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="refreshRunner">The refresh runner.</param>
        /// <param name="workbookClient">The workbook client.</param>
        /// <param name="document">The document.</param>
        /// <param name="worksheetClient">The worksheet client.</param>
        /// <param name="reportSheet">The report sheet.</param>
        /// <param name="locationsInfo">The locations info.</param>
        public void Collapse(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, Document document, IWorksheetClient worksheetClient, ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException("worksheetClient");
            }

            // A protected sheet returns quietly: no rules run and no message is shown.
            if (worksheetClient.IsProtected)
            {
                return;
            }

            // Rules run again inside Collapse, so a caller that skipped CanCollapse still cannot
            // collapse while elements update, a refresh runs, or the location has no child parts.
            // On a failed rule the method returns without showing the rule's message.
            if (!CanCollapse(session, refreshRunner, workbookClient, reportSheet, locationsInfo).IsValid)
            {
                return;
            }

            TimingEventSource.Log.EventStarted(EventType.DataCollapse, string.Empty);
            // Single() throws unless exactly one location info is supplied. This matches the
            // one-row-or-column selection that LocationSelectionRule accepts.
            var originalLocation = locationManager.GetLocation(locationsInfo.Single());
            var action = new CollapseReportPartAction(documentManager, locationManager, document, workbookClient.FullName, worksheetClient, document.GetSheet(worksheetClient.GetSheetId()), originalLocation);
            ActionResult result = action.Execute();
            if (result != ActionResult.Success)
            {
                Logger.WriteVerbose("Collapse action failed.");
                return;
            }

            // The location is looked up again from its info once the action has changed the sheet.
            // Selection and the optional refresh then use the manager's current Location object.
            originalLocation = locationManager.GetLocation(originalLocation.LocationInfo);
            worksheetClient.SelectLocation(originalLocation.LocationInfo);

            // Refresh after collapse is opt-in through the document's explore options. Even when
            // enabled, it is skipped while a refresh is already in progress or when the runner
            // reports it cannot refresh this single location.
            var refreshOnExpand = document.GetDefinition<ReportDocumentDefinition>().Options.ExploreOptions.RefreshOnExpand;
            if (refreshOnExpand &&
                !refreshRunner.IsRefreshInProgress(workbookClient) &&
                refreshRunner.CanRefreshLocations(workbookClient, new[] { originalLocation }))
            {
                refreshRunner.RefreshLocations(workbookClient, new[] { originalLocation });
            }

            TimingEventSource.Log.EventCompleted(EventType.DataCollapse, string.Empty);
        }

        /// <summary>
        /// Expands the specified location.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="supportedFeatures">The supported features by product.</param>
        /// <param name="refreshRunner">The refresh runner.</param>
        /// <param name="workbookClient">The workbook client.</param>
        /// <param name="document">The document.</param>
        /// <param name="worksheetClient">The worksheet client.</param>
        /// <param name="reportSheetDefinition">The report sheet definition.</param>
        /// <param name="locationsInfo">The locations info.</param>
        /// <param name="options">The options.</param>
        /// <param name="allowDepthSelection">if set to <c>true</c> [allow depth selection].</param>
        /// <param name="isDescendant">true if the location is a descendant; false otherwise.</param>
        public void Expand(
            DataSession session,
            ProductFeatures supportedFeatures,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            Document document,
            IWorksheetClient worksheetClient,
            ReportSheetDefinition reportSheetDefinition,
            IEnumerable<ILocationInfo> locationsInfo,
            HierarchyOptions options,
            bool allowDepthSelection,
            bool isDescendant)
        {
            // Delegates with alwaysPrompt false. The element dialog then appears only when depth
            // selection is allowed or more than one candidate element can be expanded.
            Expand(session, supportedFeatures, refreshRunner, workbookClient, document, worksheetClient, reportSheetDefinition, locationsInfo, options, allowDepthSelection, isDescendant, false);
        }

        /// <summary>
        /// Expands the specified location.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="supportedFeatures">The supported features by product.</param>
        /// <param name="refreshRunner">The refresh runner.</param>
        /// <param name="workbookClient">The workbook client.</param>
        /// <param name="document">The document.</param>
        /// <param name="worksheetClient">The worksheet client.</param>
        /// <param name="reportSheetDefinition">The report sheet definition.</param>
        /// <param name="locationsInfo">The locations info.</param>
        /// <param name="options">The options.</param>
        /// <param name="allowDepthSelection">if set to <c>true</c> [allow depth selection].</param>
        /// <param name="isDescendant">true if the location is a descendant; false otherwise.</param>
        /// <param name="alwaysPrompt">true forces the “Expand” dialog to display regardless of number of selected elements..</param>
        public void Expand(
            DataSession session,
            ProductFeatures supportedFeatures,
            IRefreshRunner refreshRunner,
            IWorkbookClient workbookClient,
            Document document,
            IWorksheetClient worksheetClient,
            ReportSheetDefinition reportSheetDefinition,
            IEnumerable<ILocationInfo> locationsInfo,
            HierarchyOptions options,
            bool allowDepthSelection,
            bool isDescendant,
            bool alwaysPrompt)
        {
            // document and worksheetClient are checked before the protection test. The remaining
            // arguments are checked only on unprotected sheets, so a protected sheet returns
            // quietly regardless of them.
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException("worksheetClient");
            }

            if (worksheetClient.IsProtected)
            {
                return;
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            if (refreshRunner == null)
            {
                throw new ArgumentNullException("refreshRunner");
            }

            if (reportSheetDefinition == null)
            {
                throw new ArgumentNullException("reportSheetDefinition");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            // Single() throws unless exactly one location info is given.
            Location location = locationManager.GetLocation(locationsInfo.Single());

            // If the location sits inside a report group, the user must confirm removing the
            // group. Cancel returns before anything in the document changes.
            ReportGroupInfo reportGroupInfo = ReportGroupInfo.GetReportGroupInfo(document, location);
            bool removeReportGroup = false;
            if (reportGroupInfo.HasReportGroup)
            {
                if (!workbookClient.DialogClient.GetOkCancelInput(Strings.RemoveGroupMessage))
                {
                    return;
                }

                removeReportGroup = true;
            }

            // The group is removed before any expand dialog is shown, so cancelling a later dialog
            // or expanding nothing still leaves the group removed. If removal itself fails, the
            // expand is abandoned.
            if (removeReportGroup)
            {
                var removeReportGroupAction = new RemoveReportGroupsAction(documentManager, document, new[] { reportGroupInfo });
                ActionResult actionResult = removeReportGroupAction.Execute();
                if (actionResult != ActionResult.Success)
                {
                    return;
                }
            }

            var reportDate = GetReportDate(documentManager, workbookClient, session);
            // Candidates are the visible criteria elements at the location that have children: a
            // tree node with a ReportElement child, or a calendar node with children. The sequence
            // is a lazy iterator, so each enumeration below (counting, criteria building) reloads
            // the element tree and re-filters.
            IEnumerable<ReportElementIdentity> candidateExpandElements = GetCandidateExpandElements(session, reportSheetDefinition, location, reportDate);

            LocationOverrideInfo locationOverrideInfo = null;
            // Override info is gathered only for a direct, non-descendant expand on a row
            // location. A location with cell overrides is marked CellBlocked. Otherwise the first
            // row override applies, falling back to LocationOverrideInfo.Default. For columns and
            // descendant expands it stays null, which the telemetry and override checks below
            // treat as having no override.
            if (!isDescendant && location.LocationInfo.TargetIdentity == LocationInfo.RowLocationInfoIdentity)
            {
                if (reportSheetDefinition.HasCellOverrides(location))
                {
                    locationOverrideInfo = new LocationOverrideInfo(LocationOverrideType.CellBlocked);
                }
                else
                {
                    locationOverrideInfo = reportSheetDefinition.GetRowOverrides(location, session).FirstOrDefault() ?? LocationOverrideInfo.Default;
                }
            }

            // These defaults apply when no dialog is shown: every candidate element with the
            // caller's options unchanged.
            IEnumerable<ReportElementIdentity> selectedElementIds = candidateExpandElements;
            HierarchyOptions selectedOptions = options;
            // Three paths follow. With depth selection, the expand-to-level dialog supplies depth
            // and all exclude flags. Otherwise, when prompting is forced or several candidates
            // exist, the element dialog supplies elements and most flags but keeps the caller's
            // depth. Otherwise a dynamic expand over an active row override asks for confirmation.
            // Each path sends override telemetry and returns on cancel.
            if (allowDepthSelection)
            {
                ExpandToLevelDialogResult dialogResult = GetExpandToLevelDialogResult(session, supportedFeatures, workbookClient, reportSheetDefinition, location, candidateExpandElements, options, isDescendant, locationOverrideInfo);
                SendExpandOverrideResultTelemetry(session, locationOverrideInfo, dialogResult.BlockedExpandWithOverrides, dialogResult.Cancel);
                if (dialogResult.Cancel || dialogResult.SelectedOptions == null)
                {
                    return;
                }

                selectedElementIds = dialogResult.SelectedElements;
                // Only the hierarchy type comes from the caller's options here. Depth,
                // expand-after, the no-data flag and all four exclude flags come from the dialog's
                // selection.
                HierarchyExcludeOptions excludeOptions = HierarchyExcludeOptionsFactory.Create(dialogResult.SelectedOptions.ExcludeUncategorized, dialogResult.SelectedOptions.ExcludeElimination, dialogResult.SelectedOptions.ExcludeIntermediateGenerations, dialogResult.SelectedOptions.IncludeRootInjectedOnDescendants);
                selectedOptions = new HierarchyOptions(options.Type, dialogResult.SelectedOptions.Depth, dialogResult.SelectedOptions.ExpandAfter, excludeOptions, dialogResult.SelectedOptions.ExcludeNoDataDescendants);
            }
            else if (alwaysPrompt || candidateExpandElements.HasMoreThanOneItem())
            {
                var expandClientInput = new ExpandClientInput(location.LocationInfo, options, isDescendant, locationOverrideInfo);
                IExpandClient client = workbookClient.GetPartElementSelectionClient(session, supportedFeatures, Strings.ExpandElementSelectionWindowTitle, reportDate, expandClientInput, reportSheetDefinition.GetParentEntities(location));
                var parentEntityIdentities = reportSheetDefinition.GetParentEntities(location);
                // With no parent entities at the location and exactly one candidate, that
                // candidate is used as the expanded set, so GetSelectionCriteria flags it. The
                // dialog client itself was created with the unreplaced parent entities.
                if (parentEntityIdentities.IsNullOrEmpty() && candidateExpandElements.HasOnlyOneItem())
                {
                    parentEntityIdentities = candidateExpandElements;
                }

                ExpandDialogResult dialogResult = client.GetExpandOptions(GetSelectionCriteria(session, candidateExpandElements, parentEntityIdentities));

                SendExpandOverrideResultTelemetry(session, locationOverrideInfo, dialogResult.BlockedExpandWithOverrides, dialogResult.Cancel);
                if (dialogResult.Cancel || dialogResult.SelectedOptions == null)
                {
                    return;
                }

                selectedElementIds = dialogResult.SelectedElements;
                // This dialog supplies neither depth nor ExcludeIntermediateGenerations, so both
                // come from the caller's options. The other exclude flags, expand-after and the
                // no-data flag come from the dialog.
                HierarchyExcludeOptions excludeOptions = HierarchyExcludeOptionsFactory.Create(dialogResult.SelectedOptions.ExcludeUncategorized, dialogResult.SelectedOptions.ExcludeElimination, options.ExcludeIntermediateGenerations, dialogResult.SelectedOptions.IncludeRootInjectedOnDescendants);
                selectedOptions = new HierarchyOptions(options.Type, options.Depth, dialogResult.SelectedOptions.ExpandAfter, excludeOptions, dialogResult.SelectedOptions.ExcludeNoDataDescendants);
            }
            else if (selectedOptions.IsDynamic && locationOverrideInfo != null && locationOverrideInfo.OverrideType != LocationOverrideType.None)
            {
                bool ignoreOverride = ExpandHelper.VerifyExcludeNoDataExpand(workbookClient.DialogClient, locationOverrideInfo);
                SendExpandOverrideResultTelemetry(session, locationOverrideInfo, true, !ignoreOverride);
                if (ignoreOverride)
                {
                    selectedOptions = new HierarchyOptions(selectedOptions.Type, selectedOptions.Depth, selectedOptions.ExpandAfter, HierarchyExcludeOptionsFactory.Create(selectedOptions), false);
                }
                else
                {
                    return;
                }
            }

            // Covers both an empty candidate list and a dialog that returned no elements. Nothing
            // is tracked, timed or changed in that case.
            if (selectedElementIds.IsNullOrEmpty())
            {
                return;
            }

            // Feature telemetry records dynamic or static expansion before the sheet is touched.
            // The element name is always the unknown placeholder here.
            session.TrackTelemetry(new TelemetryFeatureData(DateTime.UtcNow, session.DataInstance.Id.ToString(), CommonStrings.ProductName, CommonStrings.UnknownElementName, selectedOptions.IsDynamic ? FeatureUse.DynamicExpansion.GetDescription() : FeatureUse.StaticExpansion.GetDescription()));
            TimingEventSource.Log.EventStarted(EventType.DataExpand, string.Empty);

            ReportPart part = reportSheetDefinition.GetPart(location);

            // A dynamic expand only records a hierarchy root on the sheet definition. The grid
            // changes only through RefreshAndExpandLocation. If the runner cannot refresh the
            // location, the root stays recorded without a refresh.
            if (selectedOptions.IsDynamic)
            {
                reportSheetDefinition.CreateDynamicHierarchyRoot(location, selectedElementIds, selectedOptions);

                if (refreshRunner.CanRefreshLocations(workbookClient, new[] { location }))
                {
                    refreshRunner.RefreshAndExpandLocation(workbookClient, location);
                }
            }
            else
            {
                // Static expansion is bounded by two limits: the descendants the sheet can still
                // hold below the location, and the configured maximum count. When GetExpansionInfo
                // exceeds a limit it throws ExpansionOutOfRangeException. A UserDefined limit then
                // shows the expansion-limit message, and any other limit shows the
                // spreadsheet-limits message.
                int maximumSupportedExpansionCount = settingsProvider.GetMaximumExpansionCount();
                var expansionLimit = new ExpansionLimitCollection(ExpandReportPartAction.GetMaximumAllowedDescendantsCountForSheet(worksheetClient, location), maximumSupportedExpansionCount);
                PartExpansionInfo expansionInfo;
                try
                {
                    // Instance data is read through ClientInstanceDataAccess over the session,
                    // with the same report date used for the candidate list.
                    expansionInfo = new PartExpansionInfoHelper(expansionLimit).GetExpansionInfo(part, selectedElementIds, selectedOptions, reportSheetDefinition, new ClientInstanceDataAccess(session), reportDate);
                }
                catch (ExpansionOutOfRangeException ex)
                {
                    workbookClient.DialogClient.ShowMessage(ex.ExceededLimit == ExpansionLimitType.UserDefined ? Strings.ExpandNotPossibleDueToExpansionLimitMessage : Strings.ExpandNotPossibleDueToExcelLimits);
                    return;
                }

                var expandAction = new ExpandReportPartAction(documentManager, locationManager, workbookClient, document, worksheetClient, document.GetSheet(worksheetClient.GetSheetId()), session.DataInstance, location, expansionInfo);
                ActionResult result = expandAction.Execute();

                // The sheet-limit message is checked before the action result, so it can appear
                // even when the action failed. Partial output (some created locations) gets the
                // limited-expansion message; no output gets the not-possible message.
                if (expandAction.ExceedsSheetLimits)
                {
                    if (expandAction.CreatedLocations.Any())
                    {
                        workbookClient.DialogClient.ShowMessage(Strings.ExpandLimitedBySheetLimits);
                    }
                    else
                    {
                        workbookClient.DialogClient.ShowMessage(Strings.ExpandNotPossibleDueToExcelLimits);
                    }
                }

                // On failure no content is written to the grid, nothing is reselected and no
                // refresh is attempted.
                if (result != ActionResult.Success)
                {
                    Logger.WriteVerbose("Expand action failed.");
                    return;
                }

                // Writes the created parts' content to the grid, reselects the expanded location
                // and optionally refreshes the expanded and created locations together.
                HandleExpand(session, refreshRunner, workbookClient, document, worksheetClient, location.LocationInfo, expandAction.CreatedLocations, expansionInfo);
            }

            TimingEventSource.Log.EventCompleted(EventType.DataExpand, string.Empty);
        }

        /// <summary>
        /// Records telemetry only when the dialog or confirmation reported a blocked expand and
        /// override info exists. For MemberElementRestricted overrides the first element type's
        /// anonymized name is reported; every other override type reports the unknown element name.
        /// canceled chooses between the canceled and confirmed feature events.
        /// </summary>
        private static void SendExpandOverrideResultTelemetry(DataSession session, LocationOverrideInfo overrideInfo, bool blockedExpandWithOverrides, bool canceled)
        {
            if (!blockedExpandWithOverrides || overrideInfo == null)
            {
                return;
            }

            string elementTypeName = overrideInfo.OverrideType == LocationOverrideType.MemberElementRestricted ? overrideInfo.ElementTypes.First().AnonymizedName : CommonStrings.UnknownElementName;
            FeatureUse action = canceled ? FeatureUse.ExpandWithOverrideCanceled : FeatureUse.ExpandWithOverrideConfirmed;
            session.TrackTelemetry(new TelemetryFeatureData(DateTime.UtcNow, session.DataInstance.Id.ToString(), CommonStrings.ProductName, elementTypeName, action.GetDescription()));
        }

        /// <summary>
        /// Builds the expand-to-level dialog input: element info for every candidate, a preselected
        /// element when one can be chosen, the location and override info. It then shows the dialog
        /// owned by the workbook's window handle.
        /// </summary>
        private ExpandToLevelDialogResult GetExpandToLevelDialogResult(
            DataSession session,
            ProductFeatures supportedFeatures,
            IWorkbookClient workbookClient,
            ReportSheetDefinition reportSheetDefinition,
            Location location,
            IEnumerable<ReportElementIdentity> expandElements,
            HierarchyOptions options,
            bool isDescendant,
            LocationOverrideInfo overrideInfo)
        {
            // The report date is resolved again from the document and session rather than passed
            // in. Element info is fetched for criteria built from the candidates and the
            // location's parent entities.
            var elementInfoHelper = new ElementInfoHelper(session, new ReportElementResultProvider(session), GetReportDate(documentManager, workbookClient, session));
            IEnumerable<ElementInfo> elementInfos = elementInfoHelper.GetReportElementsInfo(GetSelectionCriteria(session, expandElements, reportSheetDefinition.GetParentEntities(location)), false, null, false, false);

            ExpandToLevelClientInput input = null;
            // For full-drill options with exactly one parent entity at the location, that entity's
            // info is preselected. FirstOrDefault leaves the preselection null when the parent is
            // not among the fetched element infos.
            if (options != null && options.Type == HierarchyType.FullDrill)
            {
                IEnumerable<EntityIdentity> expandedElements = reportSheetDefinition.GetParentEntities(location);
                if (expandedElements.HasOnlyOneItem())
                {
                    ElementInfo selectedElement = elementInfos.FirstOrDefault(e => e.Id.Equals(expandedElements.Single()));

                    input = new ExpandToLevelClientInput(elementInfos, selectedElement, location.LocationInfo, options, isDescendant, overrideInfo);
                }
            }

            // Without a full-drill preselection, a lone element info is preselected. Zero or
            // several infos use the constructor without a selected element.
            if (input == null)
            {
                input = elementInfos.HasOnlyOneItem() ?
                    new ExpandToLevelClientInput(elementInfos, elementInfos.First(), location.LocationInfo, options, isDescendant, overrideInfo) :
                    new ExpandToLevelClientInput(elementInfos, location.LocationInfo, options, isDescendant, overrideInfo);
            }

            return workbookClient.GetExpandToLevelClient(supportedFeatures).GetExpandOptions(input, workbookClient.WindowHandle, new ReportElementResultProvider(session).ReportElementAccess);
        }

        /// <summary>
        /// Removes the hierarchy starting at the specified location.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="sheet">The sheet.</param>
        /// <param name="locationsInfo">The locations info.</param>
        public void RemoveHierarchy(Document document, Sheet sheet, IEnumerable<ILocationInfo> locationsInfo)
        {
            // Throws for a null document or sheet and for a null or empty location list. The
            // removal action's result is discarded, so callers cannot tell whether it succeeded.
            GeneralUtility.CheckNotNull(document, "document");
            GeneralUtility.CheckNotNull(sheet, "sheet");
            GeneralUtility.CheckNotNullOrEmpty(locationsInfo, "locationsInfo");

            RemoveHierarchyInternal(document, sheet, locationsInfo);
        }

        /// <summary>
        /// Removes the hierarchy starting at the specified location.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="sheet">The sheet.</param>
        /// <param name="locations">The locations.</param>
        public void RemoveHierarchy(Document document, Sheet sheet, IEnumerable<Location> locations)
        {
            // Same checks as the info overload, for already resolved locations. The action's
            // result is likewise discarded.
            GeneralUtility.CheckNotNull(document, "document");
            GeneralUtility.CheckNotNull(sheet, "sheet");
            GeneralUtility.CheckNotNullOrEmpty(locations, "locations");

            RemoveHierarchyInternal(document, sheet, locations);
        }

        /// <summary>
        /// Determines if the worksheets in the specified workbook contain a hierarchy.
        /// </summary>
        public bool ContainsHierarchy(IWorkbookClient workbookClient, ExpansionHierarchyType hierarchyType)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            // A non-reporting workbook returns false without touching the document manager.
            if (!workbookClient.IsReportingWorkbook)
            {
                return false;
            }

            Document document = documentManager.GetDocument(workbookClient.GetDocumentId());
            // Only reporting worksheets are tested. A sheet missing from the document, or one
            // without a ReportSheetDefinition, yields null through the null-conditional chain, and
            // comparing with true counts it as having no hierarchy.
            return workbookClient.WorksheetClients
                .Where(c => c.IsReportingSheet)
                .Any(c => document.GetSheet(c.GetSheetId())?.GetDefinition<ReportSheetDefinition>()?.HasHierarchiesOfType(hierarchyType) == true);
        }

        /// <summary>
        /// Determines if the specified worksheets in the specified workbook contain a hierarchy.
        /// </summary>
        public bool ContainsHierarchy(IWorkbookClient workbookClient, IEnumerable<Guid> sheetIds, ExpansionHierarchyType hierarchyType)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            // This check comes before the reporting-workbook test, so an empty id list throws even
            // for a workbook that would otherwise return false.
            if (sheetIds.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "sheetIds");
            }

            if (!workbookClient.IsReportingWorkbook)
            {
                return false;
            }

            // The id set is built on the first reporting worksheet and at most once. If the
            // workbook has no reporting worksheets, sheetIds is never enumerated. The false
            // argument makes the Lazy non-thread-safe; it is read only inside the Any call below.
            Lazy<HashSet<Guid>> sheetIdsHashSet = new Lazy<HashSet<Guid>>(() => new HashSet<Guid>(sheetIds), false);
            Document document = documentManager.GetDocument(workbookClient.GetDocumentId());
            return workbookClient.WorksheetClients
                .Where(c => c.IsReportingSheet)
                .Any(c =>
                {
                    Guid sheetId = c.GetSheetId();
                    // A sheet counts only when it is in the requested id set and its report
                    // definition holds a hierarchy of the requested type. A missing sheet or
                    // definition gives false.
                    return sheetIdsHashSet.Value.Contains(sheetId) &&
                    document.GetSheet(sheetId)?.GetDefinition<ReportSheetDefinition>()?.HasHierarchiesOfType(hierarchyType) == true;
                });
        }

        /// <summary>
        /// Determines if the specified worksheet in the specified workbook contains hierarchy.
        /// </summary>
        /// <param name="reportSheet">The report sheet definition.</param>
        /// <param name="locationsInfo">The locations.</param>
        public bool ContainsHierarchy(ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo)
        {
            // Resolves the infos through the location manager and defers to the static check.
            return ContainsHierarchy(reportSheet, locationManager.GetLocations(locationsInfo));
        }

        /// <summary>
        /// Determines if the specified worksheet in the specified workbook contains hierarchy.
        /// </summary>
        /// <param name="reportSheet">The report sheet definition.</param>
        /// <param name="locations">The locations.</param>
        public bool ContainsHierarchy(ReportSheetDefinition reportSheet, IEnumerable<Location> locations)
        {
            return ContainsSheetHierarchy(reportSheet, locations);
        }

        /// <summary>
        /// Determines if the specified worksheet contains hierarchy at any of the locations.
        /// </summary>
        /// <param name="reportSheet">The report sheet definition.</param>
        /// <param name="locations">The locations.</param>
        public static bool ContainsSheetHierarchy(ReportSheetDefinition reportSheet, IEnumerable<Location> locations)
        {
            if (reportSheet == null)
            {
                throw new ArgumentNullException("reportSheet");
            }

            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "locations");
            }

            // True only when the sheet has hierarchies and at least one location belongs to a part
            // in one. HasHierarchies short-circuits the per-location scan.
            return reportSheet.HasHierarchies && locations.Any(l => reportSheet.IsPartInHierarchy(l));
        }

        /// <summary>
        /// Updates the expansion hierarchies across all worksheets.
        /// </summary>
        public UpdateHierarchiesResult UpdateHierarchies(DataSession session, IWorkbookClient workbookClient, ExpansionHierarchyType hierarchyType, CancellationToken cancellationToken)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            string bookName = workbookClient.FullName;
            // The document is looked up from the workbook's document id and then used without a
            // null check.
            Document document = documentManager.GetDocument(workbookClient.GetDocumentId());

            // Updating locations since this is building up parts by legacy location for the document
            UpdateLocations(document, bookName, false);

            List<ReportPart> hierarchyRootsToUpdate = new List<ReportPart>();
            // Sheets without a worksheet client in this workbook are skipped. For the rest, roots
            // of the requested type are collected as copies carrying full-format locations built
            // from the book name and sheet id.
            foreach (Sheet sheet in document.Sheets)
            {
                IWorksheetClient worksheetClient = workbookClient.GetWorksheetClient(sheet.Id);
                if (worksheetClient == null)
                {
                    continue;
                }
                
                ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                if (sheetDefinition?.HasHierarchies == true)
                {
                    hierarchyRootsToUpdate.AddRange(GetRootsToUpdate(sheetDefinition, bookName, sheet.Id, hierarchyType));
                }
            }

            // Returns null, not an empty result, when no sheet has roots of the requested type.
            // The success flag from the update is dropped, so a failed update still yields a
            // result, carrying its warnings and a null offset result.
            UpdateHierarchiesResult result = null;
            if (hierarchyRootsToUpdate.Count > 0)
            {
                var (success, messages, cellAddressOffsetResult, updatedSheetTimesInMs) = UpdateHierarchies(session, workbookClient, document, hierarchyRootsToUpdate, false, cancellationToken);
                result = new UpdateHierarchiesResult(messages, cellAddressOffsetResult, updatedSheetTimesInMs);
            }

            return result;
        }

        /// <summary>
        /// Updates the expansion hierarchies across the specified worksheets.
        /// </summary>
        public UpdateHierarchiesResult UpdateHierarchies(DataSession session, IWorkbookClient workbookClient, IEnumerable<IWorksheetClient> worksheetClients, ExpansionHierarchyType hierarchyType, CancellationToken cancellationToken)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            // Throws for a null or empty list and for any null entry in it.
            if (worksheetClients.IsNullOrEmpty() || worksheetClients.Any(c => c == null))
            {
                throw new ArgumentException("Value can't be null or empty.", "worksheetClients");
            }

            string bookName = workbookClient.FullName;
            Document document = documentManager.GetDocument(workbookClient.GetDocumentId());

            // Updating locations since this is building up parts by legacy location for the document
            UpdateLocations(document, bookName, worksheetClients.Select(c => c.GetSheetId()));

            List<ReportPart> hierarchyRootsToUpdate = new List<ReportPart>();
            // Locations are updated for every listed sheet, but only reporting worksheets
            // contribute roots. A sheet id missing from the document is skipped. Ids equal to
            // Guid.Empty were turned into null sheets and skipped by the location update.
            foreach (IWorksheetClient worksheetClient in worksheetClients.Where(c => c.IsReportingSheet))
            {
                Guid sheetId = worksheetClient.GetSheetId();
                Sheet sheet = document.GetSheet(sheetId);

                if (sheet == null)
                {
                    continue;
                }

                ReportSheetDefinition reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

                if (reportSheetDefinition?.HasHierarchies == true)
                {
                    hierarchyRootsToUpdate.AddRange(GetRootsToUpdate(reportSheetDefinition, bookName, sheet.Id, hierarchyType));
                }
            }

            UpdateHierarchiesResult result = null;
            if (hierarchyRootsToUpdate.Count > 0)
            {
                var (success, messages, cellAddressOffsetResult, updatedSheetTimesInMs) = UpdateHierarchies(session, workbookClient, document, hierarchyRootsToUpdate, false, cancellationToken);
                result = new UpdateHierarchiesResult(messages, cellAddressOffsetResult, updatedSheetTimesInMs);
            }

            return result;
        }

        /// <summary>
        /// Determines the expansion hierarchies for the specified report scope and updates the worksheets.
        /// </summary>
        public UpdateHierarchiesResult UpdateHierarchies(DataSession session, IWorkbookClient workbookClient, IWorksheetClient worksheetClient, ReportScope reportScope, ExpansionHierarchyType hierarchyType, CancellationToken cancellationToken)
        {
            // Passes a null hierarchy scope, so the full overload builds one from the single sheet
            // scope.
            return UpdateHierarchies(session, workbookClient, worksheetClient, reportScope, hierarchyType, null, cancellationToken);
        }

        /// <summary>
        /// Determines the expansion hierarchies for the specified report scope and updates the worksheets.
        /// </summary>
        public UpdateHierarchiesResult UpdateHierarchies(DataSession session, IWorkbookClient workbookClient, IWorksheetClient worksheetClient, ReportScope reportScope, ExpansionHierarchyType hierarchyType, ReportHierarchyScope hierarchyScope, CancellationToken cancellationToken)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException("workbookClient");
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException("worksheetClient");
            }

            if (reportScope == null)
            {
                throw new ArgumentNullException("reportScope");
            }

            // Only partial scopes are accepted, and Single() below requires exactly one sheet
            // scope in it.
            if (!reportScope.IsPartialScope)
            {
                throw new InvalidOperationException("This method only supports partial scope.");
            }

            string bookName = workbookClient.FullName;
            Document document = documentManager.GetDocument(workbookClient.GetDocumentId());
            if (document == null)
            {
                throw new InvalidOperationException("No document was found for the specified workbook.");
            }

            SheetScope sheetScope = reportScope.SheetScopes.Single();
            Sheet sheet = document.GetSheet(sheetScope.SheetId);
            ReportSheetDefinition reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

            // A sheet without hierarchies, like a scope without roots below, returns the unchanged
            // report scope with no messages, an empty offset result and no timings.
            if (reportSheetDefinition?.HasHierarchies != true)
            {
                return new UpdateHierarchiesResult(reportScope, Enumerable.Empty<ReportMessage>(), new CellAddressOffsetResult(), Enumerable.Empty<KeyValuePair<Guid, long>>());
            }

            // A caller-supplied hierarchy scope is used as is. Otherwise CreateHierarchyScope
            // builds one, first updating locations on that sheet. The no-hierarchy case it answers
            // with null has already returned above.
            hierarchyScope = hierarchyScope ?? CreateHierarchyScope(session, document, bookName, sheet, sheetScope, hierarchyType);
            if (hierarchyScope.HierarchyRoots.Count == 0)
            {
                return new UpdateHierarchiesResult(reportScope, Enumerable.Empty<ReportMessage>(), new CellAddressOffsetResult(), Enumerable.Empty<KeyValuePair<Guid, long>>());
            }

            // Roots are copied with full-format locations. onlyUpdateRoot is true only for a
            // user-invoked dynamic expansion. hierarchyRootParts is a lazy Select, so each
            // enumeration creates fresh part copies and fresh locations.
            IEnumerable<ReportPart> hierarchyRootParts = hierarchyScope.HierarchyRoots.Select(p => GetPartWithFullLocation(p, bookName, sheet.Id));
            (bool success, IEnumerable<ReportMessage> messages, CellAddressOffsetResult cellAddressOffsetResult, IEnumerable<KeyValuePair<Guid, long>> updatedSheetTimesInMs) updateHierarchiesResult = UpdateHierarchies(session, workbookClient, document, hierarchyRootParts, hierarchyScope.IsUserInvokedDynamicExpansion, cancellationToken);

            IEnumerable<Location> hierarchyRootLocations;
            HashSet<CellAddress> cellAddressesModifiedOutsideHierarchy;
            // For a user-invoked dynamic expansion the roots were just rebuilt, so their locations
            // are resolved again through a temporary cache. The scope's stored locations are
            // refreshed from that cache before it is cleared. Other updates reuse the locations
            // already held by the scope's roots.
            if (hierarchyType == ExpansionHierarchyType.Dynamic && hierarchyScope.IsUserInvokedDynamicExpansion)
            {
                //intermediate cache is used to ensure that a location created on the lambda call is not disposed
                ILocationCache intermediateCache = locationManager.CreateCache();
                hierarchyRootLocations = locationManager.GetLocations(hierarchyRootParts.Select(p => p.Location.LocationInfo), intermediateCache);
                hierarchyScope.UpdateLocations(locationManager, intermediateCache);
                intermediateCache.Clear();
            }
            else
            {
                // hierarchy root parts already have full locations
                hierarchyRootLocations = hierarchyScope.HierarchyRoots.Select(r => r.Location);
            }

            // all cell addresses whose value is modified as a result of hierarchy update
            cellAddressesModifiedOutsideHierarchy = new HashSet<CellAddress>(hierarchyRootLocations.Concat(hierarchyScope.HierarchyRoots.SelectMany(r => reportSheetDefinition.GetDescendantParts(r.Location).Select(p => p.Location))).Select(LocationHelper.GetCellAddress));

            // remove all cell adresses modified within hierarchy since those will be added only by content service description generation
            UpdateHierarchiesResult result = new UpdateHierarchiesResult(ReportScopeHelper.UpdateScope(reportScope, cellAddressesModifiedOutsideHierarchy.Except(hierarchyScope.HierarchyLocations), hierarchyScope.HierarchyLocations.Except(cellAddressesModifiedOutsideHierarchy)), updateHierarchiesResult.messages, updateHierarchiesResult.cellAddressOffsetResult, updateHierarchiesResult.updatedSheetTimesInMs);

            // After a user-invoked dynamic expansion the first root location is selected on the
            // worksheet, much as static expansion reselects the expanded location in HandleExpand.
            if (hierarchyScope.IsUserInvokedDynamicExpansion)
            {
                worksheetClient.SelectLocation(hierarchyRootLocations.First().LocationInfo);
            }

            return result;
        }

        /// <summary>
        /// Creates a report hierarchy scope for the specified sheet.
        /// </summary>
        public ReportHierarchyScope CreateHierarchyScope(DataSession session, Document document, string bookName, Sheet sheet, SheetScope sheetScope, ExpansionHierarchyType hierarchyType)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (sheetScope == null)
            {
                throw new ArgumentNullException("sheetScope");
            }

            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            // Locations on this sheet are updated first, so the root and descendant lookups below
            // work on up-to-date location objects.
            UpdateLocations(document, bookName, new[] { sheet.Id });
            ReportSheetDefinition reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            // Returns null for a sheet without hierarchies. UpdateHierarchies checks this case
            // before calling.
            if (reportSheetDefinition?.HasHierarchies != true)
            {
                return null;
            }

            // Each scoped row becomes a whole-row location at column 0, and each scoped column a
            // whole-column location at row 0. For example, rows {5, 7} give addresses (5, 0) and
            // (7, 0).
            List<ILocationInfo> affectedLocationsInfo = new List<ILocationInfo>();
            if (sheetScope.HasRows)
            {
                affectedLocationsInfo.AddRange(sheetScope.Rows.Select(r => LocationHelper.GetLocationInfo(bookName, sheet.Id, new CellAddress(r, 0))));
            }

            if (sheetScope.HasColumns)
            {
                affectedLocationsInfo.AddRange(sheetScope.Columns.Select(c => LocationHelper.GetLocationInfo(bookName, sheet.Id, new CellAddress(0, c))));
            }

            IEnumerable<Location> affectedLocations = locationManager.GetLocations(affectedLocationsInfo);

            ReportHierarchyScope result = new ReportHierarchyScope
            {
                IsUserInvokedDynamicExpansion = sheetScope.IsUserInvokedDynamicExpansion
            };
            // A user-invoked dynamic expansion must cover exactly one location, or this throws.
            // The part at that location becomes the only hierarchy, with just that location in its
            // set.
            if (sheetScope.IsUserInvokedDynamicExpansion)
            {
                if (!affectedLocations.HasOnlyOneItem())
                {
                    throw new InvalidOperationException("User invoked dynamic expansion is expected to happen on only one location.");
                }

                Location location = affectedLocations.Single();
                result.AddHierarchy(reportSheetDefinition.GetPart(location), new[] { location });

                return result;
            }

            // Locations with an empty cell address are left out of the containment set. Any
            // hierarchy that includes such a location therefore never counts as entirely in scope.
            HashSet<Location> affectedLocationsHashSet = new HashSet<Location>(affectedLocations.Where(l => !LocationHelper.GetCellAddress(l).IsEmpty));
            HashSet<ReportPart> hierarchyRootsToInclude = new HashSet<ReportPart>();
            HashSet<ReportPart> hierarchyRootsToExclude = new HashSet<ReportPart>();
            // Each affected location is mapped to its hierarchy root. A root is handled once,
            // either included or excluded. Locations outside any hierarchy give a null root, and
            // roots of the other hierarchy type are skipped.
            foreach (Location location in affectedLocations)
            {
                ReportPart root = reportSheetDefinition.GetRoot(location);
                bool isDynamicHierarchy = reportSheetDefinition.IsDynamicHierarchyRoot(root);
                if (root == null || hierarchyRootsToInclude.Contains(root) || hierarchyRootsToExclude.Contains(root) || isDynamicHierarchy != (hierarchyType == ExpansionHierarchyType.Dynamic))
                {
                    continue;
                }

                // A static root with no descendants has nothing to update and is skipped. A
                // dynamic root is kept even when it has no descendants yet.
                HashSet<Location> locationsHashSet = new HashSet<Location>(reportSheetDefinition.GetDescendantParts(root.Location).Select(p => p.Location));
                if (locationsHashSet.Count == 0 && !isDynamicHierarchy)
                {
                    continue;
                }

                locationsHashSet.Add(root.Location);

                // if a hierarchy is entirely within report scope we can update the entire hierarchy
                if (!locationsHashSet.IsSubsetOf(affectedLocationsHashSet))
                {
                    // A root whose hierarchy reaches outside the scope is excluded, so later
                    // locations of the same hierarchy skip it at once. Example: with scope rows
                    // 5–7 and a root at row 5 whose descendants are rows 6–8, row 8 lies outside
                    // the scope and the root is excluded.
                    hierarchyRootsToExclude.Add(root);
                }
                else if (hierarchyRootsToInclude.Add(root))
                {
                    // An included hierarchy is registered with its root part and the full set of
                    // root and descendant locations.
                    result.AddHierarchy(root, locationsHashSet);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the keep or remove only business rules.
        /// </summary>
        public IEnumerable<Location> KeepOnly(ISpreadsheetApplicationClient applicationClient, DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, Document document, Sheet sheet, IWorksheetClient worksheetClient, IEnumerable<ILocationInfo> locations)
        {
            return KeepOnly(applicationClient, session, refreshRunner, workbookClient, document, sheet, worksheetClient, locationManager.GetLocations(locations));
        }

        /// <summary>
        /// Runs the keep or remove only business rules.
        /// </summary>
        public IEnumerable<Location> KeepOnly(ISpreadsheetApplicationClient applicationClient, DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, Document document, Sheet sheet, IWorksheetClient worksheetClient, IEnumerable<Location> locations)
        {
            GeneralUtility.CheckNotNull(applicationClient, "applicationClient");
            GeneralUtility.CheckNotNull(session, "session");
            GeneralUtility.CheckNotNull(refreshRunner, "refreshRunner");
            GeneralUtility.CheckNotNull(workbookClient, "workbookClient");
            GeneralUtility.CheckNotNull(document, "document");
            GeneralUtility.CheckNotNull(sheet, "sheet");
            GeneralUtility.CheckNotNull(worksheetClient, "worksheetClient");
            GeneralUtility.CheckNotNullOrEmpty(locations, "locations");

            // With keepLocations true, every part of the hierarchy except the given locations is
            // removed.
            return KeepOrRemovePartsOfHierarchy(applicationClient, session, refreshRunner, workbookClient, document, sheet, worksheetClient, locations, true);
        }

        /// <summary>
        /// Runs the keep or remove only business rules.
        /// </summary>
        public IEnumerable<Location> RemoveOnly(ISpreadsheetApplicationClient applicationClient, DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, Document document, Sheet sheet, IWorksheetClient worksheetClient, IEnumerable<ILocationInfo> locations)
        {
            return RemoveOnly(applicationClient, session, refreshRunner, workbookClient, document, sheet, worksheetClient, locationManager.GetLocations(locations));
        }

        /// <summary>
        /// Runs the keep or remove only business rules.
        /// </summary>
        public IEnumerable<Location> RemoveOnly(ISpreadsheetApplicationClient applicationClient, DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, Document document, Sheet sheet, IWorksheetClient worksheetClient, IEnumerable<Location> locations)
        {
            GeneralUtility.CheckNotNull(applicationClient, "applicationClient");
            GeneralUtility.CheckNotNull(session, "session");
            GeneralUtility.CheckNotNull(refreshRunner, "refreshRunner");
            GeneralUtility.CheckNotNull(workbookClient, "workbookClient");
            GeneralUtility.CheckNotNull(document, "document");
            GeneralUtility.CheckNotNull(sheet, "sheet");
            GeneralUtility.CheckNotNull(worksheetClient, "worksheetClient");
            GeneralUtility.CheckNotNullOrEmpty(locations, "locations");

            // With keepLocations false, exactly the given locations are removed.
            return KeepOrRemovePartsOfHierarchy(applicationClient, session, refreshRunner, workbookClient, document, sheet, worksheetClient, locations, false);
        }

        /// <summary>
        /// Gets elements matching certain criteria at a certain location
        /// </summary>
        /// <param name="session">The data session</param>
        /// <param name="sheetDefinition">The sheet definition</param>
        /// <param name="location">The location of the expand</param>
        /// <param name="reportDate">The report date</param>
        /// <returns>The matching criteria</returns>
        private static IEnumerable<ReportElementIdentity> GetCandidateExpandElements(DataSession session, ReportSheetDefinition sheetDefinition, Location location, DateTime reportDate)
        {
            // The element tree is loaded once per enumeration of this iterator. When no part
            // exists at the location, criteria is null and the sequence is empty.
            ReportElementResult elementResult = session.GetElements();

            IEnumerable<ReportElementIdentity> criteria = GetCriteria(sheetDefinition, location)?.GetElementIdentities(session.DataInstance, ReportElementFilterOptions.Visible);
            if (criteria != null)
            {
                foreach (ReportElementIdentity parentElement in criteria)
                {
                    // Elements missing from the tree are tried as reporting calendar elements for
                    // the report date, and qualify when that calendar node has children. A tree
                    // node qualifies only when some child value is a ReportElement.
                    ReportElementNode parentNode = elementResult.GetElementNode(parentElement);
                    if (parentNode == null)
                    {
                        ReportElementNode calendarNode = GetCalendarNode(parentElement, session, elementResult, reportDate);
                        if (calendarNode?.HasChildren == true)
                        {
                            yield return parentElement;
                        }
                    }
                    else if (parentNode.Children.Any(c => c.Value is ReportElement))
                    {
                        yield return parentElement;
                    }
                }
            }
        }

        /// <summary>
        /// Collapse rules, in order: no element update running, no refresh running, exactly one
        /// row-or-column location, and that location having child parts. The last rule updates
        /// locations on the selected sheet before checking.
        /// </summary>
        private IEnumerable<IBusinessRule> GetCanCollapseRules(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo)
        {
            yield return new UpdateElementsRunningRule(session, Resources.CollapseUpdatingElementsMessage);
            yield return new DataRefreshRunningRule(refreshRunner, workbookClient, Resources.CollapseRefreshingReportMessage);
            yield return new LocationSelectionRule(locationsInfo, Strings.CollapseNotExpandedMessage);
            // locationsInfo.Single() runs when enumeration reaches this rule and throws unless
            // exactly one info was supplied.
            yield return new SelectionExpandedRule(locationManager, reportSheet, locationsInfo.Single(), l => UpdateLocations(workbookClient, LocationHelper.GetSheetInfo(l).SheetKey));
        }

        private IEnumerable<IBusinessRule> GetCanExpandRules(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition reportSheet, IEnumerable<ILocationInfo> locationsInfo, DateTime reportDate)
        {
            yield return new UpdateElementsRunningRule(session, Resources.ExpandUpdatingElementsMessage);
            yield return new DataRefreshRunningRule(refreshRunner, workbookClient, Resources.ExpandRefreshingReportMessage);
            yield return new LocationSelectionRule(locationsInfo, Strings.ExpandNoElementsMessage);
            // Same ordering as the collapse rules, ending with a check that the part's criteria
            // hold at least one expandable element. That check also updates sheet locations first
            // and uses the already resolved report date.
            yield return new ContainsExpandableElementsRule(locationManager, session, reportSheet, locationsInfo.Single(), l => UpdateLocations(workbookClient, LocationHelper.GetSheetInfo(l).SheetKey), reportDate);
        }

        private IEnumerable<ReportPart> GetRootsToUpdate(ReportSheetDefinition sheetDefinition, string bookName, Guid sheetId, ExpansionHierarchyType hierarchyUpdateType)
        {
            // A root is chosen when its dynamic flag matches the requested type. Each chosen part
            // becomes a copy carrying a full-format location, evaluated lazily.
            return sheetDefinition.HierarchyRootParts
                .Where(p => sheetDefinition.IsDynamicHierarchyRoot(p) == (hierarchyUpdateType == ExpansionHierarchyType.Dynamic))
                .Select(p => GetPartWithFullLocation(p, bookName, sheetId));
        }

        /// <summary>
        /// Runs the hierarchy update action and turns the sheets it skipped into warnings. It then
        /// writes the updated locations' descriptions to each sheet's grid and reports the time
        /// spent per sheet.
        /// </summary>
        private (bool success, IEnumerable<ReportMessage> messages, CellAddressOffsetResult cellAddressOffsetResult, IEnumerable<KeyValuePair<Guid, long>> updatedSheetTimesInMs) UpdateHierarchies(DataSession session, IWorkbookClient workbookClient, Document document, IEnumerable<ReportPart> roots, bool onlyUpdateRoot, CancellationToken cancellationToken)
        {
            var reportDate = GetReportDate(documentManager, workbookClient, session);
            UpdateReportPartHierarchiesAction updateHierarchiesAction = new UpdateReportPartHierarchiesAction(documentManager, locationManager, workbookClient, session, reportDate, roots, expansionFilter, onlyUpdateRoot, settingsProvider, cancellationToken);
            IEnumerable<ReportMessage> reportMessages = null;
            ActionResult result = updateHierarchiesAction.Execute();
            // Warnings are built even when the action fails, so callers still learn which sheets
            // hit spreadsheet limits or the descendant limit. The messages are a lazy query over
            // the action's two sheet lists.
            reportMessages = updateHierarchiesAction.SheetsNotUpdatedDueToLimitations.Select(s => new ReportMessage(Strings.CantUpdateAllHierarchiesOnSheet, ResultMessageType.Warning, s.Id))
                .Concat(updateHierarchiesAction.SheetsNotUpdatedDueToExpansionDescendantsLimits.Select(s => new ReportMessage(Strings.UpdateHierarchiesDescendantsLimitMessage, ResultMessageType.Warning, s.Id)));
            // A failed update returns no offset result and no timings, and no grid content is
            // written.
            if (result != ActionResult.Success)
            {
                return (false, reportMessages, null, Enumerable.Empty<KeyValuePair<Guid, long>>());
            }

            ContentService contentService = new ContentService(session, document);
            Stopwatch stopWatch = new Stopwatch();
            List<KeyValuePair<Guid, long>> updatedSheetTimesInMs = new List<KeyValuePair<Guid, long>>();
            // Updated locations are grouped by sheet, so one stopwatch reading covers all grid
            // writes on a sheet.
            foreach (var updatedLocationsGroup in updateHierarchiesAction.GetUpdatedLocations().GroupBy(ul => ul.SheetId))
            {
                IWorksheetClient sheetClient = workbookClient.GetWorksheetClient(updatedLocationsGroup.Key);
                stopWatch.Restart();
                foreach (UpdatedHierarchyLocationInfo updatedHierarchyLocationInfo in updatedLocationsGroup)
                {
                    ApplyReportPartContentHelper.UpdateGridSurface(sheetClient, contentService.GetDescription(updatedHierarchyLocationInfo.Locations, updatedHierarchyLocationInfo.ExcludeFromDescriptionTypes));
                }

                stopWatch.Stop();
                updatedSheetTimesInMs.Add(new KeyValuePair<Guid, long>(updatedLocationsGroup.Key, stopWatch.ElapsedMilliseconds));
            }

            // Per-sheet times add grid-write time to the action's own time for the same sheet id.
            // Example: 40 ms writing plus 60 ms in the action gives 100 ms. A sheet timed only by
            // the action keeps its own value.
            return (true, reportMessages, updateHierarchiesAction.CellAddressOffsetResult, updatedSheetTimesInMs.Concat(updateHierarchiesAction.UpdateHierarchyActionTimes).GroupBy(x => x.Key).Select(x => new KeyValuePair<Guid, long>(x.Key, x.Sum(y => y.Value))));
        }

        /// <summary>
        /// Returns a copy, leaving the sheet definition's stored part untouched. The copy's
        /// location combines the book name, the sheet id and the part's stored location info.
        /// </summary>
        private ReportPart GetPartWithFullLocation(ReportPart part, string bookName, Guid sheetId)
        {
            // reset location since it was previously populated with legacy location format
            return new ReportPart(part)
            {
                Location = locationManager.CreateLocation(LocationHelper.GetLocationInfo(bookName, new SheetInfo(sheetId), part.Location.LocationInfo), false)
            };
        }

        /// <summary>
        /// Only reporting calendar elements are resolved. The calendar manager gives the element
        /// for the report date, and that element's id is looked up in the element tree. Anything
        /// else, or a calendar element with no match for the date, yields null.
        /// </summary>
        private static ReportElementNode GetCalendarNode(ReportElementIdentity element, DataSession session, ReportElementResult reportElementResult, DateTime reportDate)
        {
            if (element is ReportingCalendarElementIdentity reportingCalendarElementIdentity)
            {
                ReportCalendarElement reportCalendarElement = session.CalendarManager.GetElement(reportingCalendarElementIdentity, reportDate);
                if (reportCalendarElement != null)
                {
                    EntityIdentity id = reportCalendarElement.Id;
                    return reportElementResult.GetElementNode(id);
                }
            }

            return null;
        }

        /// <summary>
        /// Null when the sheet definition has no part at the location.
        /// </summary>
        private static ReportCriteria GetCriteria(ReportSheetDefinition sheetDefinition, Location location)
        {
            ReportPart reportPart = sheetDefinition.GetPart(location);
            return reportPart?.Criteria;
        }

        /// <summary>
        /// Builds criteria with one element set for the session's data instance. Each element is
        /// added with a flag telling whether it is among the expanded entities; duplicate expanded
        /// entities collapse in the hash set.
        /// </summary>
        private static ReportCriteria GetSelectionCriteria(DataSession session, IEnumerable<ReportElementIdentity> elements, IEnumerable<EntityIdentity> expandedElements)
        {
            ReportCriteria selectionCriteria = new ReportCriteria();
            ReportElementSet elementSet = selectionCriteria.AddElementSet(session.DataInstance);

            HashSet<EntityIdentity> expandedElementsHashSet = new HashSet<EntityIdentity>(expandedElements);
            foreach (ReportElementIdentity element in elements)
            {
                elementSet.AddElementIdentity(element, expandedElementsHashSet.Contains(element));
            }

            return selectionCriteria;
        }

        /// <summary>
        /// Content for the created locations is written first. The expanded location is then looked
        /// up again from its info and selected. Only after that is a refresh considered, covering
        /// the expanded location and every created one.
        /// </summary>
        private void HandleExpand(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, Document document, IWorksheetClient worksheetClient, ILocationInfo locationInfo, IEnumerable<Location> createdLocations, PartExpansionInfo expansionInfo)
        {
            ContentService contentService = new ContentService(session, document);

            ApplyReportPartContentHelper.UpdateGridSurface(worksheetClient, contentService.GetDescription(createdLocations, expansionInfo.ExcludeFromDescriptionTypes));

            Location location = locationManager.GetLocation(locationInfo);
            worksheetClient.SelectLocation(location.LocationInfo);

            var refreshOnExpand = document.GetDefinition<ReportDocumentDefinition>().Options.ExploreOptions.RefreshOnExpand;
            if (refreshOnExpand)
            {
                IEnumerable<Location> affectedLocations = new[] { location }.Concat(createdLocations);
                if (!refreshRunner.IsRefreshInProgress(workbookClient) && refreshRunner.CanRefreshLocations(workbookClient, affectedLocations))
                {
                    refreshRunner.RefreshLocations(workbookClient, affectedLocations);
                }
            }
        }

        private static DateTime GetReportDate(DocumentManager documentManager, IWorkbookClient workbookClient, DataSession dataSession)
        {
            ReportDocumentDefinition rdd = documentManager.GetReportDocumentDefinition(workbookClient);

            // during document initialization this definition might not yet exist
            DateTime? reportDate = rdd?.ReportDate;
            // Falls back to today when the document has no report date. The calendar manager then
            // maps the desired date to a valid report date.
            DateTime desiredDate = reportDate ?? DateTime.Today;

            DateTime validReportDate = dataSession.CalendarManager.GetValidReportDate(desiredDate);

            return validReportDate;
        }

        /// <summary>
        /// Shared by CanKeepOnly and CanRemoveOnly, which differ only in the two messages passed
        /// in.
        /// </summary>
        private static RuleResult CanKeepOrRemoveOnly(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition sheetDefinition, IEnumerable<Location> locations, string updatingElementsErrorMessage, string refreshRunningErrorMessage)
        {
            IEnumerable<IBusinessRule> rules = GetCanKeepOrRemoveOnlyRules(session, refreshRunner, workbookClient, sheetDefinition, locations, updatingElementsErrorMessage, refreshRunningErrorMessage);

            return rules.Run();
        }

        /// <summary>
        /// Three rules: no element update running, no refresh running, and the locations belonging
        /// to exactly one hierarchy.
        /// </summary>
        private static IEnumerable<IBusinessRule> GetCanKeepOrRemoveOnlyRules(DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, ReportSheetDefinition sheetDefinition, IEnumerable<Location> locations, string updatingElementsErrorMessage, string refreshRunningErrorMessage)
        {
            yield return new UpdateElementsRunningRule(session, updatingElementsErrorMessage);
            yield return new DataRefreshRunningRule(refreshRunner, workbookClient, refreshRunningErrorMessage);
            yield return new ContainsSingleHierarchyRule(sheetDefinition, locations);
        }

        private IEnumerable<Location> KeepOrRemovePartsOfHierarchy(ISpreadsheetApplicationClient applicationClient, DataSession session, IRefreshRunner refreshRunner, IWorkbookClient workbookClient, Document document, Sheet sheet, IWorksheetClient worksheetClient, IEnumerable<Location> locations, bool keepLocations)
        {
            IEnumerable<Location> locationsToRemove;
            IEnumerable<Location> removedLocations = Enumerable.Empty<Location>();
            ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            // The eligibility rules run again here. A failed rule or a protected sheet returns an
            // empty sequence without showing a message.
            bool isAllowed = keepLocations ? CanKeepOnly(session, refreshRunner, workbookClient, sheetDefinition, locations).IsValid : CanRemoveOnly(session, refreshRunner, workbookClient, sheetDefinition, locations).IsValid;
            if (!isAllowed || worksheetClient.IsProtected)
            {
                return removedLocations;
            }

            // The rules above require a single root, so the root of the first location stands for
            // the whole hierarchy.
            Location firstLocation = locations.First();
            Location rootLocation = sheetDefinition.GetRoot(firstLocation)?.Location;
            Location selectionStart = null;
            // Keep-only removes everything in the hierarchy except the given locations. A root
            // without descendants is instead removed as a whole hierarchy, the sheet change is
            // announced, and nothing is reported as removed.
            if (keepLocations)
            {
                List<Location> descendantLocations = sheetDefinition.GetDescendantParts(rootLocation).Select(p => p.Location).ToList();
                if (descendantLocations.Count == 0)
                {
                    RemoveHierarchy(document, sheet, new[] { rootLocation });
                    documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(sheet, document));
                    return removedLocations;
                }

                // The selection start is the smallest of the first descendant, the last descendant
                // and the root, using Location ordering. Example: a root at row 10 with
                // descendants in rows 11–15 starts the selection at row 10.
                Location firstDescendant = descendantLocations[0];
                Location lastDescendant = descendantLocations[descendantLocations.Count - 1];
                selectionStart = firstDescendant < lastDescendant ? firstDescendant : lastDescendant;
                if (rootLocation < selectionStart)
                {
                    selectionStart = rootLocation;
                }

                IEnumerable<Location> hierarchyLocations = new[] { rootLocation }.Concat(descendantLocations);
                // Except also drops duplicates, and any given location outside the hierarchy is
                // ignored.
                locationsToRemove = hierarchyLocations.Except(locations);
            }
            else
            {
                locationsToRemove = locations;
            }

            // If nothing is left to remove, for example keep-only with every location of the
            // hierarchy selected, the method returns without changing the sheet or the selection.
            if (!locationsToRemove.Any())
            {
                return removedLocations;
            }

            string bookName = workbookClient.FullName;
            Guid sheetId = worksheetClient.GetSheetId();
            // Locations to remove are resolved again in full format through the workbook client's
            // location manager before the removal action uses them.
            locationsToRemove = workbookClient.LocationManager.GetLocations(locationsToRemove.Select(l => LocationHelper.GetLocationInfo(bookName, sheetId, l.LocationInfo)));

            bool locationsWereRemoved = false;
            // Removal, deletion of grid rows or columns and the location update run with screen
            // updates off. Locations are updated with document manager events suppressed for this
            // sheet, and a single PartsRemoved notification follows afterwards.
            applicationClient.ExecuteWithoutScreenUpdates(() =>
            {
                var removeAction = new RemoveReportPartsAction(documentManager, document, locationManager, locationsToRemove, true);
                ActionResult result = removeAction.Execute();
                removedLocations = removeAction.RemovedElementLocations;
                // Rows or columns are deleted only when the action completed and actually removed
                // something.
                locationsWereRemoved = result.EndState == ActionEndState.Completed && removedLocations.Any();
                if (locationsWereRemoved)
                {
                    worksheetClient.Delete(removeAction.RemovedElementLocations.Select(l => l.LocationInfo));
                    UpdateLocations(document, workbookClient.FullName, true, sheet);
                }
            });

            // Keep-only then selects a block as long as the number of given locations, starting at
            // selectionStart. Example: keeping 3 rows from row 10 selects rows 10 to 12. This
            // happens even when the removal action removed nothing.
            if (keepLocations)
            {
                ILocationInfo selectionEnd = GetLocationNRowsOrColumnsAway(selectionStart, locations.Count() - 1, workbookClient.FullName);
                if (selectionEnd != null)
                {
                    worksheetClient.SelectRegion(selectionStart.LocationInfo, selectionEnd);
                }
            }

            if (locationsWereRemoved)
            {
                documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(sheet, document, ReportDefinitionChangeType.PartsRemoved, removedLocations));
            }

            return removedLocations;
        }

        private ActionResult RemoveHierarchyInternal(Document document, Sheet sheet, IEnumerable<Location> locations)
        {
            // Runs the removal for already resolved locations and returns the action's result.
            return new RemoveHierarchyAction(documentManager, document, sheet, locations).Execute();
        }

        /// <summary>
        /// Returns the row or column n steps beyond the given location; a location that is not a
        /// whole row or column gives null. Row 0 marks a column location, so the column index
        /// moves; otherwise the row index moves. Example: row 10 with n = 2 gives row 12.
        /// </summary>
        private static LocationInfo GetLocationNRowsOrColumnsAway(Location location, int n, string bookName)
        {
            SheetInfo sheetInfo = LocationHelper.GetSheetInfo(location.LocationInfo);
            CellAddress cellAddress = LocationHelper.GetCellAddress(location.LocationInfo);
            if (!LocationHelper.IsRowOrColumn(location.LocationInfo))
            {
                return null;
            }

            CellAddress targetAddress;
            if (cellAddress.Row == 0)
            {
                targetAddress = new CellAddress(0, cellAddress.Column + n);
            }
            else
            {
                targetAddress = new CellAddress(cellAddress.Row + n, 0);
            }

            return LocationHelper.GetLocationInfo(bookName, sheetInfo.SheetKey, targetAddress);
        }

        private ActionResult RemoveHierarchyInternal(Document document, Sheet sheet, IEnumerable<ILocationInfo> locations)
        {
            // Resolves the infos through the location manager before running the removal.
            return new RemoveHierarchyAction(documentManager, document, sheet, locationManager.GetLocations(locations)).Execute();
        }

        /// <summary>
        /// Used by the collapse and expand rules. It finds the document for the workbook and
        /// updates locations on one sheet, doing nothing when no document is found. An unknown
        /// sheet id gives a null sheet, which the final overload skips.
        /// </summary>
        private void UpdateLocations(IDocumentContainerClient workbookClient, Guid sheetId)
        {
            Document document = documentManager.GetDocument(workbookClient);
            if (document == null)
            {
                return;
            }

            UpdateLocations(document, workbookClient.FullName, false, document.GetSheet(sheetId));
        }

        private void UpdateLocations(Document document, string bookName, IEnumerable<Guid> sheetIds)
        {
            // Guid.Empty ids become null entries that are skipped. An empty id list means the
            // whole book is updated, while a list holding only empty ids updates nothing.
            UpdateLocations(document, bookName, false, sheetIds.Select(id => id == Guid.Empty ? null : document.GetSheet(id)).ToArray());
        }

        /// <summary>
        /// A null document does nothing. With no sheets (null or empty array) the whole book is
        /// updated; otherwise each non-null sheet is updated in turn. The suppress flag goes to
        /// UpdateLocationsService and is true only on the keep/remove path.
        /// </summary>
        private void UpdateLocations(Document document, string bookName, bool suppressDocumentManagerEvents, params Sheet[] sheets)
        {
            if (document == null)
            {
                return;
            }

            UpdateLocationsService updateLocationsService = new UpdateLocationsService(locationManager, documentManager, document, suppressDocumentManagerEvents);
            if (sheets.IsNullOrEmpty())
            {
                updateLocationsService.Update(bookName, true);
                return;
            }

            foreach (Sheet sheet in sheets.Where(s => s != null))
            {
                updateLocationsService.Update(bookName, sheet, true);
            }
        }

        private class ContainsSingleHierarchyRule : IBusinessRule
        {
            private readonly ReportSheetDefinition sheetDefinition;
            private readonly IEnumerable<Location> locations;

            public ContainsSingleHierarchyRule(ReportSheetDefinition sheetDefinition, IEnumerable<Location> locations)
            {
                this.sheetDefinition = sheetDefinition;
                this.locations = locations;
            }

            /// <summary>
            /// Valid only when the sheet has hierarchies and the roots found for the locations
            /// include a non-null one and consist of exactly one item. The two error messages tell
            /// apart hitting no hierarchy and hitting several.
            /// </summary>
            public RuleResult IsValid()
            {
                if (!sheetDefinition.HasHierarchies)
                {
                    return new RuleResult() { IsValid = false, ErrorMessage = Strings.KeepOrRemoveOnlyNoHierarchyErrorMessage };
                }

                IEnumerable<ReportPart> rootParts = sheetDefinition.GetRoots(locations);
                if (rootParts.Any(r => r != null))
                {
                    return rootParts.HasOnlyOneItem() ? new RuleResult() { IsValid = true } : new RuleResult() { IsValid = false, ErrorMessage = Strings.KeepOrRemoveOnlySingleHierarchyErrorMessage };
                }

                return new RuleResult() { IsValid = false, ErrorMessage = Strings.KeepOrRemoveOnlyNoHierarchyErrorMessage };
            }
        }

        private class LocationSelectionRule : IBusinessRule
        {
            private readonly IEnumerable<ILocationInfo> locations;
            private readonly string errorMessage;

            public LocationSelectionRule(IEnumerable<ILocationInfo> locations, string errorMessage)
            {
                this.locations = locations;
                this.errorMessage = errorMessage;
            }

            public RuleResult IsValid()
            {
                // determine if there is more than one location in the selection
                int validLocationCount = locations?.Take(2).Count() ?? 0;
                // Take(2) counts at most two items, so a large selection is not enumerated in
                // full, and a null selection counts as zero. Valid only for exactly one location
                // that is a whole row or column.
                if (validLocationCount == 1 && LocationHelper.IsRowOrColumn(locations.Single()))
                {
                    return new RuleResult() { IsValid = true };
                }

                return new RuleResult() { IsValid = false, ErrorMessage = errorMessage };
            }
        }

        private class UpdateElementsRunningRule : IBusinessRule
        {
            private readonly DataSession session;
            private readonly string errorMessage;

            public UpdateElementsRunningRule(DataSession session, string errorMessage)
            {
                this.session = session;
                this.errorMessage = errorMessage;
            }

            /// <summary>
            /// Invalid while the session is still fetching elements. The message is empty when the
            /// rule passes.
            /// </summary>
            public RuleResult IsValid()
            {
                bool isGettingElements = session.IsGettingElements;
                return new RuleResult() { IsValid = !isGettingElements, ErrorMessage = isGettingElements ? errorMessage : string.Empty };
            }
        }

        private class DataRefreshRunningRule : IBusinessRule
        {
            private readonly IRefreshRunner refreshRunner;
            private readonly IWorkbookClient workbookClient;
            private readonly string errorMessage;

            public DataRefreshRunningRule(IRefreshRunner refreshRunner, IWorkbookClient workbookClient, string errorMessage)
            {
                this.refreshRunner = refreshRunner;
                this.workbookClient = workbookClient;
                this.errorMessage = errorMessage;
            }

            /// <summary>
            /// Invalid while a refresh is in progress for this workbook. The message is empty when
            /// the rule passes.
            /// </summary>
            public RuleResult IsValid()
            {
                bool isRunning = refreshRunner.IsRefreshInProgress(workbookClient);
                return new RuleResult() { IsValid = !isRunning, ErrorMessage = isRunning ? errorMessage : string.Empty };
            }
        }

        private class SelectionExpandedRule : IBusinessRule
        {
            private readonly ReportSheetDefinition reportSheet;
            private readonly ILocationInfo locationInfo;
            private readonly Action<ILocationInfo> updateLocationsAction;
            private readonly ILocationManager locationManager;

            public SelectionExpandedRule(ILocationManager locationManager, ReportSheetDefinition reportSheet, ILocationInfo locationInfo, Action<ILocationInfo> updateLocationsAction)
            {
                this.reportSheet = reportSheet;
                this.locationInfo = locationInfo;
                this.updateLocationsAction = updateLocationsAction;
                this.locationManager = locationManager;

            }

            /// <summary>
            /// Locations on the selected sheet are updated before the check, so HasChildParts sees
            /// the current parts. A null sheet counts as not expanded. The error text is always the
            /// collapse not-expanded message.
            /// </summary>
            public RuleResult IsValid()
            {
                updateLocationsAction.Invoke(locationInfo);

                bool isExpanded = reportSheet?.HasChildParts(locationManager.GetLocation(locationInfo)) ?? false;
                return new RuleResult { IsValid = isExpanded, ErrorMessage = isExpanded ? string.Empty : Strings.CollapseNotExpandedMessage };
            }
        }

        private class ContainsExpandableElementsRule : IBusinessRule
        {
            private readonly DataSession session;
            private readonly ReportSheetDefinition reportSheet;
            private readonly ILocationInfo locationInfo;
            private readonly Action<ILocationInfo> updateLocationsAction;
            private readonly ILocationManager locationManager;
            private readonly DateTime reportDate;

            public ContainsExpandableElementsRule(
                ILocationManager locationManager,
                DataSession session,
                ReportSheetDefinition reportSheet,
                ILocationInfo locationInfo,
                Action<ILocationInfo> updateLocationsAction,
                DateTime reportDate)
            {
                this.session = session;
                this.reportSheet = reportSheet;
                this.locationInfo = locationInfo;
                this.updateLocationsAction = updateLocationsAction;
                this.locationManager = locationManager;
                this.reportDate = reportDate;
            }

            /// <summary>
            /// Locations on the sheet are updated first, then the part at the location and the
            /// element tree are fetched.
            /// </summary>
            public RuleResult IsValid()
            {
                updateLocationsAction.Invoke(locationInfo);

                ReportPart part = reportSheet.GetPart(locationManager.GetLocation(locationInfo));
                ReportElementResult criteriaResults = session.GetElements();
                string errorMessage = string.Empty;

                if (part != null && criteriaResults != null)
                {
                    IEnumerable<ReportElementIdentity> criteria = part.Criteria.GetElementIdentities(session.DataInstance, ReportElementFilterOptions.Visible);
                    int validElements = 0;
                    // Each visible criteria element is classified. Time elements, and elements
                    // found neither in the tree nor the calendar, set the time-or-unknown message.
                    // Childless ones set the no-elements message. Those with children count as
                    // valid. A later message overwrites an earlier one, and the loop stops once
                    // more than one valid element is found.
                    foreach (var element in criteria)
                    {
                        if (element.ElementType.KnownElementType == KnownElementType.Time)
                        {
                            errorMessage = Resources.ExpandTimeOrUnknownElementsMessage;
                            continue;
                        }

                        ReportElementNode elementNode = criteriaResults.GetElementNode(element);
                        if (elementNode == null)
                        {
                            ReportElementNode calendarNode = GetCalendarNode(element, session, criteriaResults, reportDate);
                            if (calendarNode == null)
                            {
                                errorMessage = Resources.ExpandTimeOrUnknownElementsMessage;
                            }
                            else if (calendarNode.HasChildren)
                            {
                                validElements++;
                            }
                            else
                            {
                                errorMessage = Strings.ExpandNoElementsMessage;
                            }
                        }
                        else if (!elementNode.HasChildren)
                        {
                            errorMessage = Strings.ExpandNoElementsMessage;
                        }
                        else
                        {
                            validElements++;
                        }

                        if (validElements > 1)
                        {
                            break;
                        }
                    }

                    // Any valid element clears the message. Example: criteria [time element,
                    // account with children] first sets the time message, then counts 1 valid
                    // element and passes. Criteria [time element] alone fails with the time
                    // message.
                    if (validElements > 0)
                    {
                        errorMessage = string.Empty;
                    }
                }
                else
                {
                    // A missing part or a missing element tree fails with the no-elements message.
                    errorMessage = Strings.ExpandNoElementsMessage;
                }

                return new RuleResult { IsValid = errorMessage.IsNullOrEmpty(), ErrorMessage = errorMessage };
            }
        }
    }
}
