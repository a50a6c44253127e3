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
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Operations.Validations.Apply;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Applies report group content.
    /// </summary>
    public class ApplyReportGroupService : IApplyReportPartContent<ReportGroupApplyInput>
    {
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly DocumentManager documentManager;
        private readonly IApplyUserClient userClient;
        private readonly IReportElementAccess reportElementAccess;
        private readonly ICalendarElementAccessAsync calendarElementAccess;
        private readonly DataInstance dataInstance;
        private readonly ICalendarInfoProviderAsync calendarInfoProvider;
        private readonly IReportHierarchyService reportHierarchyService;
        /// <summary>
        /// Set by Apply on each call, so this field holds the locations of the most recent apply
        /// only.
        /// </summary>
        private IEnumerable<ILocationInfo> locationsToApply;
        /// <summary>
        /// Set to the active workbook by Apply and by ValidateInternal; RetrieveAllRules reads
        /// it.
        /// </summary>
        private IWorkbookClient workbookClient;
        private readonly IApplicationSettings applicationSettings;
        private readonly IReportSettings reportSettings;

        /// <summary>
        /// Gets the data to apply for each location.
        /// </summary>
        /// <value><seealso cref="ReportGroupApplyInput"/>.</value>
        public ReportGroupApplyInput DataToApply { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyReportGroupService" /> class.
        /// </summary>
        /// 
        /// <param name="reportSettings">Reporting settings<see cref="IReportSettings"/>.</param>
        /// <param name="calendarInfoProvider"><seealso cref="ICalendarInfoProviderAsync"/>.</param>
        public ApplyReportGroupService(ISpreadsheetApplicationClient applicationClient, DocumentManager documentManager, IApplyUserClient userClient, IReportElementAccess reportElementAccess,
            ICalendarElementAccessAsync calendarElementAccess, ICalendarInfoProviderAsync calendarInfoProvider, DataInstance dataInstance, IReportSettings reportSettings)
            : this(applicationClient, documentManager, userClient, reportElementAccess, calendarElementAccess, calendarInfoProvider, dataInstance, null, reportSettings)
        {
        }

        /// <summary>
        /// When reportHierarchyService is null, a default is built from the active workbook's
        /// location manager, so an active workbook must exist at construction time.
        /// calendarInfoProvider is not null-checked, but Apply calls it unconditionally.
        /// </summary>
        public ApplyReportGroupService(ISpreadsheetApplicationClient applicationClient, DocumentManager documentManager, IApplyUserClient userClient, IReportElementAccess reportElementAccess,
            ICalendarElementAccessAsync calendarElementAccess, ICalendarInfoProviderAsync calendarInfoProvider, DataInstance dataInstance, IReportHierarchyService reportHierarchyService, IReportSettings reportSettings)
        {
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
            this.userClient = Throw.IfNull(userClient, nameof(userClient));
            this.reportElementAccess = Throw.IfNull(reportElementAccess, nameof(reportElementAccess));
            this.calendarElementAccess = Throw.IfNull(calendarElementAccess, nameof(calendarElementAccess));
            this.dataInstance = Throw.IfNull(dataInstance, nameof(dataInstance));
            // The cast assumes the application client also implements the async interface; any
            // other client throws InvalidCastException here.
            this.applicationSettings = this.applicationClient.ApplicationSettings;
            this.calendarInfoProvider = calendarInfoProvider;
            this.reportHierarchyService = reportHierarchyService ?? new ReportHierarchyService(this.documentManager, this.applicationClient.GetActiveWorkbookClient().LocationManager, this.applicationClient.SettingsProvider);
            this.reportSettings = Throw.IfNull(reportSettings, nameof(reportSettings));
        }

        #region IApplyReportPartContent

        /// <summary>
        /// Determines if the content group can be applied to one of the locations provided.
        /// </summary>
        /// <param name="locations">The locations to perform the apply operation on.
        /// If no input is provided for this parameter, the current selection is used.</param>
        /// <param name="dataToApply"><seealso cref="ReportGroupApplyInput"/>.</param>
        /// <returns>true if it can be applied, false otherwise.</returns>
        public bool CanApply(IEnumerable<ILocationInfo> locations, ReportGroupApplyInput dataToApply)
        {
            // Always true; the real checks happen in IsApplyAllowed, Validate and Apply.
            return true;
        }

        /// <summary>
        /// Determines if the locations and input data have the correct geometry for the apply operation.
        /// If no input is provided for the locations, the current selection is used.
        /// </summary>
        /// <param name="locations">The locations to perform the apply operation on.
        /// If no input is provided for this parameter, the current selection is used.</param>
        /// <returns>Result of if report group can be applied or not</returns>
        public bool CanApply(IEnumerable<ILocationInfo> locations)
        {
            return true;
        }

        /// <summary>
        /// Determines if the locations and input data have the correct geometry for the apply operation.
        /// If no input is provided for the locations, the current selection is used.
        /// </summary>
        /// <param name="locations">The locations to perform the apply operation on.
        /// If no input is provided for this parameter, the current selection is used.</param>
        /// <param name="dataToApply"><seealso cref="ReportGroupApplyInput"/>.</param>
        /// <returns>Result of if report group can be applied or not</returns>
        public bool IsApplyAllowed(IEnumerable<ILocationInfo> locations, ReportGroupApplyInput dataToApply)
        {
            if (dataToApply == null)
            {
                throw new ArgumentNullException(nameof(dataToApply));
            }

            return ValidateInternal(locations, dataToApply).IsValid;
        }

        /// <summary>
        /// Determines the specific reason why an invalid apply is not valid.
        /// </summary>
        /// <param name="locations">The locations to perform the apply operation on.</param>
        /// <param name="dataToApply"><seealso cref="ReportGroupApplyInput"/>.</param>
        /// <returns>The result of the apply validation.</returns>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations, ReportGroupApplyInput dataToApply)
        {
            if (dataToApply == null)
            {
                throw new ArgumentNullException(nameof(dataToApply));
            }

            return ValidateInternal(locations, dataToApply);
        }

        /// <summary>
        /// Determines the specific reason why an invalid apply is not valid.
        /// </summary>
        /// <param name="locations">The locations to perform the apply operation on.</param>
        /// <returns>The result of the apply validation.</returns>
        public RuleResult Validate(IEnumerable<ILocationInfo> locations)
        {
            // With no data the element rule is left out and the other rules run.
            return ValidateInternal(locations, null);
        }

        /// <summary>
        /// Executes the group apply operation on the locations provided. If a location provided is invalid
        /// it is skipped and the apply is retried on the remaining locations.
        /// </summary>
        /// <param name="locations">The locations to perform the apply operation on.
        /// If no input is provided for this parameter, the current selection is used.</param>
        /// <param name="dataToApply">The data to apply to the active worksheet.</param>
        /// <returns> Returns true if the operation was successful.</returns>
        public bool Apply(IEnumerable<ILocationInfo> locations, ReportGroupApplyInput dataToApply)
        {
            this.locationsToApply = locations ?? throw new ArgumentNullException(nameof(locations));
            this.DataToApply = dataToApply ?? throw new ArgumentNullException(nameof(dataToApply));

            TimingEventSource.Log.EventStarted(EventType.ApplyGroup, dataToApply.DisplayName);

            this.workbookClient = applicationClient.GetActiveWorkbookClient();

            TimingEventSource.Log.SubEventStarted(EventType.ApplyGroup, EventType.AllBusinessRules, this.DataToApply.DisplayName);
            var workbookClient = this.workbookClient;
            var activeSheetClient = workbookClient.GetActiveWorksheetClient();
            // Document and sheet may be null when the workbook has no reporting document yet; the
            // rules receive them as is.
            var (document, sheet) = GetActiveDocumentAndSheet(activeSheetClient);

            // The async calendar and conversion calls are blocked on synchronously, since Apply
            // has a synchronous contract.
            var reportRange = this.calendarInfoProvider.GetCalendarRangeAsync().GetAwaiter().GetResult();
            var validReportDate = ApplyReportPartContentHelper.GetValidReportDate(reportRange, document);
            var isDateRelative = ApplyReportPartContentHelper.AreDatesRelativeByDefault(document, this.reportSettings);
            var applyActionInputCore = ApplyExtensions.ToApplyActionInputCore(dataToApply.SelectedElements, false, validReportDate, isDateRelative, this.reportElementAccess, this.calendarElementAccess, this.dataInstance).GetAwaiter().GetResult();

            // The hierarchy prompt only runs when locations were explicitly selected. If the user
            // declines, Apply returns false before any business rule runs.
            if (!this.DataToApply.SelectedLocations.IsNullOrEmpty() && !ApplyReportPartContentHelper.ConditionallyPromptAndRemoveHierarchy(activeSheetClient, this.applicationClient.DialogClient,
                this.reportHierarchyService, this.DataToApply.SelectedLocations, workbookClient.LocationManager, document))
            {
                return false;
            }

            // Business rules run against the element-level input before the group input is built;
            // the first failing rule shows its message and stops the apply.
            if (!this.WarnForFailedBusinessRule(document, sheet, this.locationsToApply, applyActionInputCore, dataToApply.GroupApplyType))
            {
                return false;
            }

            var applyInputToAction = ApplyExtensions.ToReportGroupApplyActionInput(dataToApply, validReportDate, isDateRelative, this.reportElementAccess, this.calendarElementAccess, this.dataInstance).GetAwaiter().GetResult();
            // The size limit uses the group's total element count, because each element takes a
            // row or column and may push past the sheet's maximum.
            var rule = new RowOrColumnLimitsExceededRule(
                this.locationsToApply,
                isGroupAction: true,
                entityCount: applyInputToAction.TotalCount,
                activeSheetClient.LastUsedRow,
                activeSheetClient.LastUsedColumn,
                activeSheetClient.MaximumNumberOfRows,
                activeSheetClient.MaximumNumberOfColumns);

            RuleResult isApplyRulesValidResult = rule.IsValid();
            if (!isApplyRulesValidResult.IsValid)
            {
                this.applicationClient.DialogClient.ShowMessage(isApplyRulesValidResult.ErrorMessage);

                return false;
            }

            // On an early return, the started timing events are never marked completed.
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyGroup, EventType.AllBusinessRules, this.DataToApply.DisplayName);

            IAction applyAction;

            // The start location's identity picks the orientation; anything that is not a row
            // identity is treated as columns.
            if (applyInputToAction.StartLocation.TargetIdentity == LocationInfo.RowLocationInfoIdentity)
            {
                applyAction = new ApplyReportGroupToRowsAction(this.workbookClient, this.documentManager, applyInputToAction, this.dataInstance, validReportDate, this.applicationSettings);
            }
            else
            {
                applyAction = new ApplyReportGroupToColumnsAction(this.workbookClient, this.documentManager, applyInputToAction, this.dataInstance, validReportDate, this.applicationSettings);
            }

            TimingEventSource.Log.SubEventStarted(EventType.ApplyGroup, EventType.ActionExecute, this.DataToApply.DisplayName);
            var result = applyAction.Execute();
            TimingEventSource.Log.SubEventCompleted(EventType.ApplyGroup, EventType.ActionExecute, this.DataToApply.DisplayName);

            TimingEventSource.Log.SubEventStarted(EventType.ApplyGroup, EventType.RetrieveDescriptionInfo, this.DataToApply.DisplayName);
            // Descriptions are written only for a completed action. The cast to IApplyAction holds
            // because both action types are constructed here.
            if (result.EndState == ActionEndState.Completed)
            {
                // GetOrCreateReportingDocument is used because the action may have just created
                // the document that was null before.
                this.DisplayContentToGridSurface(this.documentManager.GetOrCreateReportingDocument(workbookClient, validReportDate, new ReportInstanceInfo(this.dataInstance), this.applicationSettings), ((IApplyAction)applyAction).Result, applyInputToAction, workbookClient);
            }

            TimingEventSource.Log.SubEventCompleted(EventType.ApplyGroup, EventType.RetrieveDescriptionInfo, this.DataToApply.DisplayName);

            TimingEventSource.Log.EventCompleted(EventType.ApplyGroup, dataToApply.DisplayName);

            // Success depends on the action result, not on whether descriptions were displayed.
            return result == ActionResult.Success;
        }

        #endregion

        /// <summary>
        /// Displays the warning dialog and handles the user selection on whether or not to perform the apply operation.
        /// </summary>
        /// <returns>Whether or not to skip the locations specified.</returns>
        private bool WarnForFailedBusinessRule(Document document, Sheet sheet, IEnumerable<ILocationInfo> locations, ApplyActionInput input, ReportGroupApplyType groupApplyType)
        {
            bool valid = true;

            // Rules are evaluated in list order, so only the first failure is reported.
            foreach (var rule in this.RetrieveAllRules(document, sheet, locations, input, groupApplyType, this.DataToApply))
            {
                RuleResult validationResult = rule.IsValid();

                if (!validationResult.IsValid)
                {
                    this.userClient.ShowMessageAsync(validationResult.ErrorMessage).GetAwaiter().GetResult();

                    valid = false;
                    break;
                }
            }

            return valid;
        }

        private List<IBusinessRule> RetrieveAllRules(Document document, Sheet sheet, IEnumerable<ILocationInfo> locations, ApplyActionInput input, ReportGroupApplyType groupApplyType, ReportGroupApplyInput dataToApply)
        {
            // An empty Guid stands in for a sheet not yet known to the document, so the location
            // rule still gets a value.
            Guid sheetId = sheet == null ? Guid.Empty : sheet.Id;
            var rules = new List<IBusinessRule>()
            {
                new SingleRowOrColumnSelectionRule(locations),
                new LocationInReportGroupRule(this.workbookClient.LocationManager, document, sheetId, locations),
                new ReportGroupTimeRule(input),
            };

            if (dataToApply != null)
            {
                rules.Insert(2, new AtLeastOneElementSelectedRule(dataToApply));
            }

            // Before checks sibling selection; every other apply type checks parent and child
            // consistency instead.
            if (groupApplyType == ReportGroupApplyType.Before)
            {
                rules.Add(new ReportGroupSiblingSelectionRule(input, groupApplyType));
            }
            else
            {
                rules.Add(new ReportGroupChildrenParentValidationRule(input, groupApplyType));
            }

            return rules;
        }

        private RuleResult ValidateInternal(IEnumerable<ILocationInfo> locations, ReportGroupApplyInput dataToApply)
        {
            this.workbookClient = this.applicationClient.GetActiveWorkbookClient();
            var worksheetClient = this.workbookClient.GetActiveWorksheetClient();
            (Document document, Sheet sheet) = this.GetActiveDocumentAndSheet(worksheetClient);

            // Validation uses an empty action input, so the time and sibling/child rules see no
            // elements here, unlike in Apply.
            var applyActionInput = new ApplyActionInput();

            foreach (var rule in this.RetrieveAllRules(document, sheet, locations, applyActionInput, dataToApply?.GroupApplyType ?? default(ReportGroupApplyType), dataToApply))
            {
                RuleResult result = rule.IsValid();
                if (!result.IsValid)
                {
                    return result;
                }
            }

            // An empty error message marks success, the same convention the rules use.
            return new RuleResult() { IsValid = true, ErrorMessage = string.Empty };
        }

        private (Document document, Sheet sheet) GetActiveDocumentAndSheet(IWorksheetClient worksheetClient)
        {
            Document document = this.documentManager.GetDocument(this.workbookClient);
            Sheet sheet = document?.GetSheet(worksheetClient.GetSheetId());
            return (document, sheet);
        }

        private void DisplayContentToGridSurface(Document document, IEnumerable<ApplyResultInfo> elements, ReportGroupInputToAction dataToApply, IWorkbookClient workbookClient)
        {
            ContentService contentService = new ContentService(this.dataInstance, this.reportElementAccess, this.calendarElementAccess, document);

            CellValueItemCollection description = contentService.GetDescription(elements);

            // Screen updates are suspended while the grid is written, so the sheet redraws once
            // instead of per cell.
            this.applicationClient.ExecuteWithoutScreenUpdates(() => ApplyReportPartContentHelper.UpdateGridSurface(dataToApply.TotalCount, description, elements, workbookClient));
        }
    }
}
