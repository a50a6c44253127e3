/*
 * Validates a report-group apply request and then writes the group into the active worksheet as
 * rows or columns. Apply stores the locations and input in fields and resolves the active
 * workbook, data session, document, sheet and report date. It then passes through three gates in
 * order: an optional hierarchy-removal prompt, the ordered business rules (stopping at the first
 * failure), and a row/column limit check. The action matching the start location's target then
 * runs, and only a completed action has its results drawn on the grid surface. Validate and
 * IsApplyAllowed run the same rule list against an empty ApplyActionInput.
 */
using System;
using System.Collections.Generic;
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
    /// Class that executes ApplyAction on a spreadsheet for ReportGroup Context
    /// </summary>
    public class ApplyReportGroupService : IApplyReportPartContent<ReportGroupApplyInput>
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly DocumentManager documentManager;
        private readonly IApplyUserClient userClient;
        private readonly ApplicationSession applicationSession;
        private readonly IReportElementResultProvider reportElementResultProvider;
        /// <summary>
        /// Set by each Apply call. It is only read again by that same call.
        /// </summary>
        private IEnumerable<ILocationInfo> locationsToApply;
        /// <summary>
        /// Overwritten with the active workbook by both Apply and ValidateInternal.
        /// RetrieveAllRules reads it for its location manager, so it must be set before rules are
        /// built.
        /// </summary>
        private IWorkbookClient workbookClient;
        private readonly IReportHierarchyService reportHierarchyService;
        private readonly IApplicationSettings applicationSettings;

        /// <summary>
        /// Set only by Apply and kept after it returns. WarnForFailedBusinessRule reads it to
        /// decide whether the element rule is added.
        /// </summary>
        public ReportGroupApplyInput DataToApply { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyReportGroupService"/> class.
        /// </summary>
        public ApplyReportGroupService(
            ISpreadsheetApplicationClient applicationClient,
            DocumentManager documentManager,
            IApplyUserClient userClient,
            ApplicationSession applicationSession,
            IReportElementResultProvider reportElementResultProvider,
            IReportHierarchyService reportHierarchyService)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.reportElementResultProvider = reportElementResultProvider ?? throw new ArgumentNullException(nameof(reportElementResultProvider));
            // The settings are read once here and passed to every action this instance creates.
            this.applicationSettings = this.applicationClient.ApplicationSettings;
            // Without an injected hierarchy service, one is built from the workbook that is active
            // at construction time, not at apply time.
            this.reportHierarchyService = reportHierarchyService ?? new ReportHierarchyService(this.documentManager, this.applicationClient.GetActiveWorkbookClient().LocationManager, this.applicationClient.SettingsProvider);
        }

        /// <summary>
        /// Convenience overload that always falls back to the default hierarchy service.
        /// </summary>
        public ApplyReportGroupService(
            ISpreadsheetApplicationClient applicationClient,
            DocumentManager documentManager,
            IApplyUserClient userClient,
            ApplicationSession applicationSession,
            IReportElementResultProvider reportElementResultProvider)
            : this(applicationClient, documentManager, userClient, applicationSession, reportElementResultProvider, null)
        {
        }

        public bool CanApply(IEnumerable<ILocationInfo> locations, ReportGroupApplyInput dataToApply)
        {
            return true;
        }

        public bool CanApply(IEnumerable<ILocationInfo> locations)
        {
            return true;
        }

        /// <summary>
        /// True only when every rule built by RetrieveAllRules passes for these locations and data.
        /// </summary>
        public bool IsApplyAllowed(IEnumerable<ILocationInfo> locations, ReportGroupApplyInput dataToApply)
        {
            if (dataToApply == null)
            {
                throw new ArgumentNullException(nameof(dataToApply));
            }

            return ValidateInternal(locations, dataToApply).IsValid;
        }

        public RuleResult Validate(IEnumerable<ILocationInfo> locations, ReportGroupApplyInput dataToApply)
        {
            if (dataToApply == null)
            {
                throw new ArgumentNullException(nameof(dataToApply));
            }

            return ValidateInternal(locations, dataToApply);
        }

        /// <summary>
        /// With no data, the element rule is left out and the sibling/children choice uses the
        /// enum's default value.
        /// </summary>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations)
        {
            return ValidateInternal(locations, null);
        }

        public bool Apply(IEnumerable<ILocationInfo> locations, ReportGroupApplyInput dataToApply)
        {
            // Both arguments are required. A null throws before any timing event or workbook
            // access.
            this.locationsToApply = locations ?? throw new ArgumentNullException(nameof(locations));
            this.DataToApply = dataToApply ?? throw new ArgumentNullException(nameof(dataToApply));
            TimingEventSource.Log.EventStarted(EventType.ReportGroupApply, dataToApply.DisplayName);
            this.workbookClient = this.applicationClient.GetActiveWorkbookClient();
            DataSession dataSession = this.applicationSession.GetDataSession(this.workbookClient.Identity);
            TimingEventSource.Log.SubEventStarted(EventType.ReportGroupApply, EventType.Validation,
                this.DataToApply.DisplayName);
            IWorksheetClient worksheetClient = this.workbookClient.GetActiveWorksheetClient();
            var (document, sheet) = this.GetActiveDocumentAndSheet(worksheetClient);
            DateTime reportDate = ApplyReportPartContentHelper.GetValidReportDate(this.documentManager, dataSession, this.applicationClient);
            bool relativeDates = ApplyReportPartContentHelper.AreDatesRelativeByDefault(document, dataSession.DataInstance.DataAdapterId);
            // This input feeds the business rules below; a separate group input is built later for
            // the action itself.
            var applyInput = dataToApply.SelectedElements.ToApplyActionInputCore(false, reportDate, relativeDates, dataSession, this.reportElementResultProvider);
            // The hierarchy prompt only runs when the input names selected locations; declining it
            // aborts the apply with false.
            if (!this.DataToApply.SelectedLocations.IsNullOrEmpty()
                && !ApplyReportPartContentHelper.ConditionallyPromptAndRemoveHierarchy(worksheetClient, this.applicationClient.DialogClient, this.reportHierarchyService, this.DataToApply.SelectedLocations, this.workbookClient.LocationManager, document))
            {
                return false;
            }

            // Business-rule failures are reported through userClient, while the limit check below
            // reports through DialogClient.
            if (!this.WarnForFailedBusinessRule(document, sheet, locationsToApply, applyInput, dataToApply.GroupApplyType))
            {
                return false;
            }

            var input = ApplyExtensions.ToReportGroupApplyActionInput(dataToApply, this.applicationClient, reportDate, relativeDates, dataSession, this.reportElementResultProvider);
            // Checks that TotalCount new rows or columns still fit after the sheet's last used row
            // and column, within the worksheet maximums.
            var rule = new RowOrColumnLimitsExceededRule(locationsToApply, true, input.TotalCount, worksheetClient.LastUsedRow, worksheetClient.LastUsedColumn, worksheetClient.MaximumNumberOfRows, worksheetClient.MaximumNumberOfColumns);
            RuleResult result = rule.IsValid();
            if (!result.IsValid)
            {
                this.applicationClient.DialogClient.ShowMessage(result.ErrorMessage);
                return false;
            }

            TimingEventSource.Log.SubEventCompleted(EventType.ReportGroupApply, EventType.Validation,
                this.DataToApply.DisplayName);

            IAction applyGroupReportAction;
            // A row start location renders the group down rows; any other target identity renders
            // it across columns.
            if (input.StartLocation.TargetIdentity == LocationInfo.RowLocationInfoIdentity)
            {
                applyGroupReportAction =
                    new ApplyReportGroupToRowsAction(
                        this.workbookClient,
                        this.documentManager,
                        input,
                        dataSession.DataInstance,
                        reportDate,
                        this.applicationSettings);
            }
            else
            {
                applyGroupReportAction =
                    new ApplyReportGroupToColumnsAction(
                        this.workbookClient,
                        this.documentManager,
                        input,
                        dataSession.DataInstance,
                        reportDate,
                        this.applicationSettings);
            }

            TimingEventSource.Log.SubEventStarted(EventType.ReportGroupApply, EventType.ReportRendering,
                this.DataToApply.DisplayName);
            ActionResult actionResult = applyGroupReportAction.Execute();
            TimingEventSource.Log.SubEventCompleted(EventType.ReportGroupApply, EventType.ReportRendering,
                this.DataToApply.DisplayName);
            TimingEventSource.Log.SubEventStarted(EventType.ReportGroupApply, EventType.GridSurface,
                this.DataToApply.DisplayName);
            // Only a Completed end state draws content on the grid. The reporting document is
            // fetched or created here, just before that step.
            if (actionResult.EndState == ActionEndState.Completed)
            {
                this.DisplayContentToGridSurface(
                    this.documentManager.GetOrCreateReportingDocument(
                        this.workbookClient, reportDate,
                        new ReportInstanceInfo(dataSession.DataInstance),
                        this.applicationSettings),
                    ((IApplyResult)applyGroupReportAction).Result,
                    input,
                    this.workbookClient,
                    dataSession);
            }

            TimingEventSource.Log.SubEventCompleted(EventType.ReportGroupApply, EventType.GridSurface,
                this.DataToApply.DisplayName);
            TimingEventSource.Log.EventCompleted(EventType.ReportGroupApply, dataToApply.DisplayName);

            // True only when the action result equals ActionResult.Success, whether or not the
            // grid was updated.
            return actionResult == ActionResult.Success;
        }

        /// <summary>
        /// Shows only the first failing rule's message and returns false. Rules after it are not
        /// evaluated.
        /// </summary>
        private bool WarnForFailedBusinessRule(Document document, Sheet sheet, IEnumerable<ILocationInfo> locations, ApplyActionInput input, ReportGroupApplyType groupApplyType)
        {
            bool isRuleValid = true;
            var rules = this.RetrieveAllRules(document, sheet, locations, input, groupApplyType, this.DataToApply);
            foreach (var rule in rules)
            {
                var ruleResult = rule.IsValid();
                if (!ruleResult.IsValid)
                {
                    this.userClient.ShowMessage(ruleResult.ErrorMessage);
                    isRuleValid = false;
                    break;
                }
            }

            return isRuleValid;
        }

        /// <summary>
        /// With data the list is SingleRowOrColumnSelection, LocationInReportGroup,
        /// AtLeastOneElementSelected, ReportGroupTime, then the group-type rule (five rules);
        /// without data it has four.
        /// </summary>
        private List<IBusinessRule> RetrieveAllRules(Document document, Sheet sheet, IEnumerable<ILocationInfo> locations, ApplyActionInput input, ReportGroupApplyType groupApplyType, ReportGroupApplyInput dataToApply)
        {
            // A null sheet, for example when no document exists, passes an empty Guid as the key.
            Guid sheetKey = sheet?.Id ?? Guid.Empty;
            var rules = new List<IBusinessRule>
            {
                new SingleRowOrColumnSelectionRule(locations),
                new LocationInReportGroupRule(workbookClient.LocationManager, document, sheetKey, locations),
                new ReportGroupTimeRule(input),
            };

            // With no input to apply (Validate without data), the element rule is left out.
            if (dataToApply != null)
            {
                // Inserting at index 2 places the element rule after the location rules and before
                // the time rule.
                rules.Insert(2, new AtLeastOneElementSelectedRule(dataToApply));
            }

            // Sibling applies get the sibling selection rule; every other group type gets the
            // children/parent rule.
            if (groupApplyType == ReportGroupApplyType.Sibling)
            {
                rules.Add(new ReportGroupSiblingSelectionRule(input, groupApplyType));
            }
            else
            {
                rules.Add(new ReportGroupChildrenParentValidationRule(input, groupApplyType));
            }

            return rules;
        }

        /// <summary>
        /// Returns the first failing rule's result unchanged, or a fresh valid result with an empty
        /// message when all pass.
        /// </summary>
        private RuleResult ValidateInternal(IEnumerable<ILocationInfo> locations, ReportGroupApplyInput dataToApply)
        {
            // Sets the workbook client field to the active workbook, as Apply does.
            this.workbookClient = this.applicationClient.GetActiveWorkbookClient();
            IWorksheetClient worksheetClient = this.workbookClient.GetActiveWorksheetClient();
            var (document, sheet) = this.GetActiveDocumentAndSheet(worksheetClient);
            // Validation has no prepared apply input, so the time rule and group-type rule receive
            // an empty ApplyActionInput.
            var input = new ApplyActionInput();
            var rules = this.RetrieveAllRules(document, sheet, locations, input, dataToApply?.GroupApplyType ?? default(ReportGroupApplyType), dataToApply);

            foreach (var rule in rules)
            {
                var res = rule.IsValid();
                if (!res.IsValid)
                {
                    return res;
                }
            }

            return new RuleResult { IsValid = true, ErrorMessage = string.Empty };
        }

        /// <summary>
        /// Reads the workbookClient field, so it must be called after that field is set. The sheet
        /// is null when no document is found.
        /// </summary>
        private (Document, Sheet) GetActiveDocumentAndSheet(IWorksheetClient worksheetClient)
        {
            Document document = this.documentManager.GetDocument(this.workbookClient);
            Sheet sheet = document?.GetSheet(worksheetClient.GetSheetId());
            return (document, sheet);
        }

        /// <summary>
        /// Builds the description cells from the rendered results, then updates the grid with
        /// screen updates suspended for the whole write.
        /// </summary>
        private void DisplayContentToGridSurface(Document document, IEnumerable<ApplyResultInfo> elements, ReportGroupInputToAction dataToApply, IWorkbookClient workbookClient, DataSession dataSession)
        {
            var contentService = new ContentService(dataSession, document);
            CellValueItemCollection description = contentService.GetDescription(elements);
            this.applicationClient.ExecuteWithoutScreenUpdates(
                () =>
                    ApplyReportPartContentHelper.UpdateGridSurface(dataToApply.TotalCount, description, elements, workbookClient));
        }
    }
}
