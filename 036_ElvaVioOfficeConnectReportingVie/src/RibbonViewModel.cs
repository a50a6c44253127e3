/*
 * Runs the commands of the reporting ribbon and the row, column and cell menus against the active
 * workbook. The constructor takes only the collaborators that don't depend on the application view
 * model. The application view model, the updater and the application clients come later through
 * the Set methods, and most members use them without a null check, so those setters have to run
 * before any command. A typical command resolves the active workbook client, looks up its Document
 * through the DocumentManager and its DataSession, builds a service for that one call, validates
 * the selection, and runs the change (often through
 * ReportHighlightViewModel.ExecuteWithoutFormatting). It then invalidates ribbon controls so their
 * enabled states are read again through RibbonState and the Can/Is members. Async service calls
 * inside synchronous commands are waited on with GetAwaiter().GetResult().
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using ClearContentHelper = ElvaVio.OfficeConnect.Reporting.Operations.ClearContentHelper;
using CopyDefinitionService = ElvaVio.OfficeConnect.Reporting.Services.CopyDefinitionService;
using CreateReportGroupService = ElvaVio.OfficeConnect.Reporting.Services.CreateReportGroupService;
using IGetElementsService = ElvaVio.OfficeConnect.Reporting.Operations.IGetElementsService;
using PasteDefinitionService = ElvaVio.OfficeConnect.Reporting.Services.PasteDefinitionService;
using RepeatingReportService = ElvaVio.OfficeConnect.Reporting.Operations.RepeatingReportService;
using ReportHierarchyService = ElvaVio.OfficeConnect.Reporting.Services.ReportHierarchyService;
using RuleResult = ElvaVio.OfficeConnect.Reporting.Services.RuleResult;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The view model behind the reporting ribbon and the row, column and cell menus. It runs the
    /// commands on the active workbook through the application view model's services and clients;
    /// <see cref="RibbonState"/> tells which commands are enabled. The application view model is
    /// handed in after both are built, since it is built with this view model.
    /// </summary>
    public class RibbonViewModel
    {
        /// <summary>The coordinate action that explores a cell.</summary>
        private static readonly Identity ExploreCellActionId = new StringIdentity("ExploreCell");

        /// <summary>
        /// These five are fixed at construction and are never replaced.
        /// </summary>
        private readonly ILogOnViewModel logOnViewModel;
        private readonly IGetElementsService getElementsService;
        private readonly IDataAccessClient dataAccessClient;
        private readonly IDataAdapterDefinitionProvider dataAdapterDefinitionProvider;
        private readonly ISharedSettingsClient sharedSettingsClient;
        /// <summary>
        /// The fields from here down stay null until SetApplicationClients, SetApplicationViewModel
        /// or SetApplicationUpdater assigns them.
        /// </summary>
        private ICriteriaAccessFactory criteriaAccessFactory;
        private IFindReplaceClient findReplaceClient;
        private IManageGroupsClient manageGroupsClient;
        private IReportMessageClient reportMessageClient;
        /// <summary>
        /// Null until SetApplicationViewModel. ActiveWorkbookClient and the Is/Can members that use
        /// "?." tolerate that; ApplicationClient, DocumentManager and the command bodies
        /// dereference it directly.
        /// </summary>
        private IApplicationViewModel applicationViewModel;
        private ApplicationUpdater applicationUpdater;
        /// <summary>
        /// Created in SetApplicationViewModel from the application client. It holds what
        /// CopyReportDefinition stores and PasteReportDefinition reads back.
        /// </summary>
        private IClipboardClient<CopyDefinitionInfo> clipboardClient;

        /// <summary>
        /// Each argument passes through Throw.IfNull before it is stored, so these five fields are
        /// set once a constructor call completes.
        /// </summary>
        public RibbonViewModel(
            ILogOnViewModel logOnViewModel,
            IGetElementsService getElementsService,
            IDataAccessClient dataAccessClient,
            IDataAdapterDefinitionProvider dataAdapterDefinitionProvider,
            ISharedSettingsClient sharedSettingsClient)
        {
            this.logOnViewModel = Throw.IfNull(logOnViewModel, nameof(logOnViewModel));
            this.getElementsService = Throw.IfNull(getElementsService, nameof(getElementsService));
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
            this.dataAdapterDefinitionProvider = Throw.IfNull(dataAdapterDefinitionProvider, nameof(dataAdapterDefinitionProvider));
            this.sharedSettingsClient = Throw.IfNull(sharedSettingsClient, nameof(sharedSettingsClient));
        }

        /// <summary>Gets the log on view model that the log on button runs.</summary>
        public ILogOnViewModel LogOnViewModel => this.logOnViewModel;

        /// <summary>Gets the enabled states of the commands; null until the application view model is set.</summary>
        public MenuState RibbonState { get; private set; }

        /// <summary>Gets the task pane view model of the active workbook, or null when it has none.</summary>
        public TaskPaneViewModel TaskPaneViewModel
        {
            get
            {
                // ActiveWorkbookClient is null when no application view model is set, so the check
                // below stops before applicationViewModel is dereferenced.
                IWorkbookClient workbookClient = this.ActiveWorkbookClient;
                // Exists is asked first, so GetViewModel is only called for a workbook that has an
                // elements task pane; otherwise callers get null and fall back through "?.".
                if (workbookClient == null || !this.applicationViewModel.ElementsTaskPaneContainerClient.Exists(workbookClient.Identity))
                {
                    return null;
                }

                return this.applicationViewModel.ElementsTaskPaneContainerClient.GetViewModel(workbookClient.Identity);
            }
        }

        /// <summary>Gets a value indicating whether values can be set (planned) with the product.</summary>
        public bool IsSetValuesSupported => this.applicationViewModel?.AreFeaturesSupported(ProductFeatures.SetValues) ?? false;

        /// <summary>Gets a value indicating whether zeros and blanks are hidden in reports.</summary>
        public bool IsSuppressZerosAndBlanksPressed => this.applicationViewModel?.ApplicationSettings?.HideZerosAndBlanks ?? false;

        /// <summary>
        /// Null when there is no application view model or no active workbook; HasActiveWorkbook is
        /// checked before GetActiveWorkbookClient is called. Almost every command starts from this
        /// value and returns early on null.
        /// </summary>
        private IWorkbookClient ActiveWorkbookClient =>
            this.applicationViewModel != null && this.applicationViewModel.ApplicationClient.HasActiveWorkbook
                ? this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient()
                : null;

        /// <summary>
        /// No null guard: reading this before SetApplicationViewModel throws a
        /// NullReferenceException.
        /// </summary>
        private ISpreadsheetApplicationClient ApplicationClient => this.applicationViewModel.ApplicationClient;

        /// <summary>
        /// Same dependency as ApplicationClient; the manager belongs to the session of the
        /// application view model.
        /// </summary>
        private DocumentManager DocumentManager => this.applicationViewModel.ApplicationSession.DocumentManager;

        /// <summary>Shows the licence terms.</summary>
        public static void OpenLicenseTerms()
        {
            // The using block disposes the form once the modal dialog returns.
            using (var form = new LicenseAgreementForm { ProductDisplayName = CommonStrings.ProductName })
            {
                form.ShowDialog(ApplicationMessageBox.DefaultOwner);
            }
        }

        /// <summary>
        /// Builds RibbonState and the clipboard client from the given view model. Calling this
        /// again replaces both with new instances, so data copied through the previous clipboard
        /// client is no longer read by paste.
        /// </summary>
        public void SetApplicationViewModel(IApplicationViewModel applicationViewModel)
        {
            this.applicationViewModel = Throw.IfNull(applicationViewModel, nameof(applicationViewModel));
            this.RibbonState = new MenuState(applicationViewModel, this.logOnViewModel);
            this.clipboardClient = applicationViewModel.ApplicationClient.CreateClipboardClient();
        }

        /// <summary>
        /// CheckForUpdates does nothing until an updater is set here.
        /// </summary>
        public void SetApplicationUpdater(ApplicationUpdater applicationUpdater)
        {
            this.applicationUpdater = Throw.IfNull(applicationUpdater, nameof(applicationUpdater));
        }

        /// <summary>
        /// Sets the clients that work through the application client. They are handed in after
        /// this view model is built, since the application client is built with the ribbon view
        /// over this view model.
        /// </summary>
        public void SetApplicationClients(ICriteriaAccessFactory criteriaAccessFactory, IFindReplaceClient findReplaceClient, IManageGroupsClient manageGroupsClient, IReportMessageClient reportMessageClient)
        {
            // All four are required; the criteria factory feeds ReportContentHelper, and the other
            // three back the find, manage-groups and message dialogs.
            this.criteriaAccessFactory = Throw.IfNull(criteriaAccessFactory, nameof(criteriaAccessFactory));
            this.findReplaceClient = Throw.IfNull(findReplaceClient, nameof(findReplaceClient));
            this.manageGroupsClient = Throw.IfNull(manageGroupsClient, nameof(manageGroupsClient));
            this.reportMessageClient = Throw.IfNull(reportMessageClient, nameof(reportMessageClient));
        }

        #region Connection

        /// <summary>Loads the elements of the active workbook's data instance again.</summary>
        public async Task UpdateElements()
        {
            // Without an active workbook nothing is loaded and no controls are invalidated.
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            if (workbookClient == null)
            {
                return;
            }

            DataSession dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            // The load uses the workbook's own data session with GetElementsOption.MostCurrent.
            // All ribbon controls are then invalidated, because many enabled states depend on the
            // loaded elements.
            await this.getElementsService.GetElements(workbookClient.Identity, dataSession, GetElementsOption.MostCurrent).ConfigureAwait(false);
            this.ApplicationClient.RibbonClient.InvalidateAllControls();
        }

        /// <summary>
        /// Each refresh wrapper hands one RefreshRunner method to Refresh. Forming that delegate
        /// dereferences applicationViewModel at call time, before Refresh checks for an active
        /// workbook.
        /// </summary>
        public Task RefreshActiveSheet() => this.Refresh(this.applicationViewModel.RefreshRunner.RefreshActiveSheet);

        public Task RefreshSelectedRange() => this.Refresh(this.applicationViewModel.RefreshRunner.RefreshSelectedRange);

        public Task RefreshSelectedSheets() => this.Refresh(this.applicationViewModel.RefreshRunner.RefreshSelectedSheets);

        public Task RefreshActiveWorkbook() => this.Refresh(this.applicationViewModel.RefreshRunner.RefreshWorkbook);

        #endregion

        #region Workbook

        /// <summary>Shows and applies the properties of the active workbook's report document.</summary>
        public void ShowDocumentProperties()
        {
            // The chain stops at the first missing piece: no workbook, no document, or a document
            // without a ReportDocumentDefinition all lead to the return below.
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            Document document = workbookClient == null ? null : this.DocumentManager.GetDocument(workbookClient);
            ReportDocumentDefinition definition = document?.GetDefinition<ReportDocumentDefinition>();
            if (definition == null)
            {
                return;
            }

            DataSession dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            // The hierarchy result may be null; then the resource strings for level and corporate
            // currency are used as the two currency descriptions.
            IHierarchyResult hierarchyResult = new ReportElementResultProvider(dataSession).HierarchyResult;
            var settingsClient = new DocumentSettingsClient(
                this.ApplicationClient,
                this.DocumentManager,
                this.dataAdapterDefinitionProvider,
                hierarchyResult?.HierarchyElementCurrencyDescription ?? Properties.Resources.LevelCurrencyDescription,
                hierarchyResult?.DefaultCurrencyDescription ?? Properties.Resources.CorporateCurrencyDescription,
                definition.ReportDate);
            // Both the settings and an editable definition are read before the dialog opens. The
            // dialog works on editedDefinition.
            DocumentSettingsInfo settingsInfo = settingsClient.GetDocumentSettingsInfoAsync(dataSession.DataInstance).GetAwaiter().GetResult();
            ReportDocumentDefinition editedDefinition = settingsClient.GetDocumentDefinitionAsync(dataSession.DataInstance).GetAwaiter().GetResult();

            // The dialog client is chosen with the current report-group and set-values feature
            // flags, so it can offer only supported options.
            IDocumentPropertiesClient propertiesClient = this.ApplicationClient.GetDocumentPropertiesClient(this.AreReportGroupsSupported(), this.IsSetValuesSupported);
            if (propertiesClient.ShowDialog(
                    dataSession,
                    this.dataAccessClient,
                    settingsInfo,
                    editedDefinition,
                    dataSession.CalendarManager.EarliestCalendarDate,
                    dataSession.CalendarManager.LatestCalendarDate))
            {
                // ApplyAsync runs only when ShowDialog returns true; a cancelled dialog applies
                // nothing and invalidates no controls.
                settingsClient.ApplyAsync(dataSession.DataInstance, editedDefinition).GetAwaiter().GetResult();
                this.ApplicationClient.RibbonClient.InvalidateAllControls();
            }
        }

        /// <summary>Shows the user settings.</summary>
        public void ShowUserSettings(bool isLoggedIn)
        {
            // The caller supplies isLoggedIn; this method does not read the log on state itself.
            this.ApplicationClient.DialogClient.ShowUserSettingsDialog(
                this.applicationViewModel.ApplicationSettings,
                this.sharedSettingsClient,
                this.applicationViewModel.SupportedFeatures,
                this.IsSetValuesSupported,
                isLoggedIn);
        }

        #endregion

        #region Design

        /// <summary>Shows the report label definitions of the active workbook.</summary>
        public void ShowLabelDefinitions() => this.CreateReportContentHelper().ShowLabelDefinitions();

        /// <summary>
        /// Returns false until the application view model is set.
        /// </summary>
        public bool IsLabelSuppressionSupported() => this.applicationViewModel?.AreFeaturesSupported(ProductFeatures.LabelSuppression) ?? false;

        public bool ShouldEnableLabelSuppressions()
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            IWorksheetClient worksheetClient = workbookClient?.GetActiveWorksheetClient();
            // Three conditions must hold: RibbonState allows applying labels (false while it is
            // null), a worksheet is active, and the suppression location client can show for it.
            // The worksheet client comes from workbookClient?., so a non-null worksheet implies a
            // non-null workbook for the third check.
            return (this.RibbonState?.CanApplyLabels ?? false)
                   && worksheetClient != null
                   && this.ApplicationClient.GetSuppressionLocationClient(workbookClient.Identity).CanShow(workbookClient, worksheetClient, this.DocumentManager);
        }

        /// <summary>Shows the report label suppressions of the selected row.</summary>
        public void ShowLabelSuppressions() => this.CreateReportContentHelper().ShowLabelSuppressions();

        /// <summary>Shows and applies the suppression properties of the selected rows, columns or cells.</summary>
        public void ShowSelectionProperties() => this.CreateReportContentHelper().ShowSelectionProperties();

        /// <summary>
        /// A new helper is built on each call, so it always sees the current session and the
        /// criteria factory from SetApplicationClients.
        /// </summary>
        private ReportContentHelper CreateReportContentHelper() =>
            new ReportContentHelper(this.applicationViewModel.ApplicationSession, this.ApplicationClient, this.dataAccessClient, this.criteriaAccessFactory);

        /// <summary>Clears the data of the reports of the active workbook, leaving their design.</summary>
        public void ClearData()
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            Document document = workbookClient == null ? null : this.DocumentManager.GetDocument(workbookClient);
            if (document == null)
            {
                return;
            }

            // The variable starts null and is filled inside the busy action. It is read only after
            // ExecuteAsBusy has returned.
            IEnumerable<ReportMessage> messages = null;
            this.ApplicationClient.ExecuteAsBusy(() =>
            {
                // Clearing uses the QueryResultReplacementText from the application settings.
                messages = ClearContentHelper.ClearContent(this.ApplicationClient, workbookClient, document, this.DocumentManager, this.applicationViewModel.ApplicationSettings.QueryResultReplacementText);
            });

            if (!messages.IsNullOrEmpty())
            {
                // Messages from clearing are shown for this workbook before the controls are
                // invalidated.
                this.reportMessageClient.DisplayMessages(workbookClient, messages).GetAwaiter().GetResult();
            }

            this.ApplicationClient.RibbonClient.InvalidateAllControls();
        }

        #endregion

        #region Show

        /// <summary>Shows or hides the elements task pane of the active workbook.</summary>
        public void SetTaskPaneVisibility(bool show)
        {
            this.applicationViewModel.SetTaskPaneVisibility(show);
            // Only the show-task-pane button is invalidated, since only its pressed state changes.
            this.ApplicationClient.RibbonClient.InvalidateShowTaskPaneButton();
        }

        /// <summary>Hides (or shows) rows of zeros and blanks: sets them in the active report's document, which the refresh reads, and refreshes the active report with the setting.</summary>
        public Task SetSuppressZerosAndBlanks(bool isPressed)
        {
            IApplicationSettings settings = this.applicationViewModel.ApplicationSettings;
            // The setting is saved before the document is touched, so it is stored even when there
            // is no report document or no refresh.
            settings.HideZerosAndBlanks = isPressed;
            settings.Save();

            ReportDocumentDefinition definition = this.ActiveWorkbookClient == null ? null : this.DocumentManager.GetDocument(this.ActiveWorkbookClient)?.GetDefinition<ReportDocumentDefinition>();
            if (definition != null)
            {
                const ReportSuppressions zerosAndBlanks = ReportSuppressions.ZeroRows | ReportSuppressions.BlankRows;
                // Only the zero-row and blank-row flags change. For example, with Suppressions =
                // ZeroRows | BlankRows | X and isPressed false, the mask ~(ZeroRows | BlankRows)
                // leaves X; with isPressed true both flags are ORed back and X is kept.
                definition.Suppressions = isPressed ? definition.Suppressions | zerosAndBlanks : definition.Suppressions & ~zerosAndBlanks;
            }

            // The refresh runs only when RibbonState allows refreshing the active sheet; otherwise
            // a completed task is returned and the changed definition waits for the next refresh.
            return (this.RibbonState?.CanRefreshActiveSheet ?? false) ? this.applicationViewModel.RefreshRunner.RefreshActiveSheet(this.ActiveWorkbookClient) : Task.CompletedTask;
        }

        /// <summary>Switches the highlighting of the report cells (adaptive cells) of the active workbook.</summary>
        public void EnableAdaptiveCells(bool isPressed)
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            if (workbookClient == null)
            {
                return;
            }

            // Applies highlighting for the whole workbook client, then invalidates only the
            // adaptive-cells button.
            this.applicationViewModel.ReportHighlightViewModel.Apply(workbookClient, isPressed);
            this.ApplicationClient.RibbonClient.InvalidateAdaptiveCellsButton();
        }

        public bool IsAdaptiveCellsEnabledOnCurrentSheet()
        {
            // A non-null worksheet client implies an active workbook, which implies a set
            // application view model, so the dereference after && is reached only when it is set.
            IWorksheetClient worksheetClient = this.ActiveWorkbookClient?.GetActiveWorksheetClient();
            return worksheetClient != null && this.applicationViewModel.ReportHighlightViewModel.IsEnabled(worksheetClient);
        }

        #endregion

        #region Explore

        /// <summary>
        /// Each Explore variant records its own FeatureUse and then calls the matching
        /// ExploreViewModel method. Expand, ExpandAll and ExpandToLeafLevel differ only in the
        /// HierarchyType passed.
        /// </summary>
        public void Expand(UserActionOrigin origin) => this.Explore(origin, FeatureUse.Expand, e => e.Expand());

        public void ExpandAll(UserActionOrigin origin) => this.Explore(origin, FeatureUse.ExpandAll, e => e.Expand(HierarchyType.ExpandAll));

        public void ExpandToLeafLevel(UserActionOrigin origin) => this.Explore(origin, FeatureUse.ExpandToLeafLevel, e => e.Expand(HierarchyType.ExpandToLeafLevel));

        public void ExpandToLevel(UserActionOrigin origin) => this.Explore(origin, FeatureUse.ExpandToLevel, e => e.ExpandToLevel());

        public void ModifyExpansion(UserActionOrigin origin) => this.Explore(origin, FeatureUse.ModifyExpansion, e => e.ModifyExpansion());

        public void Collapse(UserActionOrigin origin) => this.Explore(origin, FeatureUse.Collapse, e => e.Collapse());

        /// <summary>
        /// The Can members answer false until the application view model is set.
        /// </summary>
        public bool CanExpand() => this.applicationViewModel?.ExploreViewModel.CanExpand() ?? false;

        public bool CanCollapse() => this.applicationViewModel?.ExploreViewModel.CanCollapse() ?? false;

        public bool CanModifyExpansion() => this.applicationViewModel?.ExploreViewModel.CanModifyExpansion() ?? false;

        /// <summary>Keeps only the selected rows or columns of their part of the report.</summary>
        public void KeepOnly(UserActionOrigin origin) => this.KeepOrRemoveOnly(origin, true);

        /// <summary>Removes the selected rows or columns from their part of the report.</summary>
        public void RemoveOnly(UserActionOrigin origin) => this.KeepOrRemoveOnly(origin, false);

        /// <summary>
        /// The keep flag selects CanKeepOnly or CanRemoveOnly. With no usable context (see
        /// GetHierarchyContext) the answer is false and no service is built.
        /// </summary>
        public bool CanKeepOrRemoveOnly(bool keep)
        {
            HierarchyContext context = this.GetHierarchyContext();
            if (context == null)
            {
                return false;
            }

            ReportHierarchyService service = this.CreateHierarchyService(context);
            RuleResult result = keep
                ? service.CanKeepOnly(context.Session, this.applicationViewModel.RefreshRunner, context.WorkbookClient, context.SheetDefinition, context.Locations)
                : service.CanRemoveOnly(context.Session, this.applicationViewModel.RefreshRunner, context.WorkbookClient, context.SheetDefinition, context.Locations);
            return result.IsValid;
        }

        /// <summary>Runs the cell explorer on the selected cell.</summary>
        public void ExploreSelection()
        {
            // Without a coordinate actions client the command silently does nothing.
            ICoordinateActionsClient client = this.applicationViewModel.CoordinateActionsClient;
            if (client == null)
            {
                return;
            }

            // The action is waited on synchronously with CancellationToken.None, so it cannot be
            // cancelled from here.
            client.Execute(ExploreCellActionId, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// When applicationViewModel is null, the first operand is false and &amp;&amp; skips the
        /// second, which dereferences it without "?.".
        /// </summary>
        public bool IsCellExplorerSupported() =>
            (this.applicationViewModel?.AreFeaturesSupported(ProductFeatures.ReportActions) ?? false)
            && (this.applicationViewModel.CoordinateActionsClient?.IsActionAvailable(ExploreCellActionId) ?? false);

        /// <summary>Views the selected coordinate by another element type.</summary>
        public void ShowViewByDialog()
        {
            // No null check: this requires the application view model to be set.
            this.applicationViewModel.CoordinatePivotService.PivotCoordinate();
        }

        /// <summary>Retrieves the details of the selected cell.</summary>
        public async Task ShowDetails()
        {
            RuleResult result = await this.applicationViewModel.ShowDetailService.ShowDetails().ConfigureAwait(false);
            // An error is shown only for a non-null, invalid result that carries a message; a null
            // result or an empty message shows nothing.
            if (result != null && !result.IsValid && !string.IsNullOrEmpty(result.ErrorMessage))
            {
                this.ApplicationClient.DialogClient.ShowError(result.ErrorMessage);
            }
        }

        public bool IsShowDetailSupported() => this.applicationViewModel?.AreFeaturesSupported(ProductFeatures.ShowDetails) ?? false;

        #endregion

        #region Set values

        /// <summary>Switches setting values on the active sheet on or off.</summary>
        public async Task ToggleSetValues(bool enable)
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            if (workbookClient == null)
            {
                return;
            }

            // After the toggle, all controls are invalidated because set-values mode changes many
            // enabled states.
            await this.applicationViewModel.SetValuesHelper.ToggleSetValues(workbookClient, enable).ConfigureAwait(false);
            this.ApplicationClient.RibbonClient.InvalidateAllControls();
        }

        /// <summary>Submits the values set on the active sheet.</summary>
        public async Task SetValues()
        {
            // No active-workbook check here; the helper works on its own notion of the active
            // sheet. Only the submit button is invalidated.
            await this.applicationViewModel.SetValuesHelper.SetValues().ConfigureAwait(false);
            this.ApplicationClient.RibbonClient.InvalidateSubmitValuesButton();
        }

        #endregion

        #region Filters

        /// <summary>Lets the user choose the filters of the active sheet.</summary>
        public void ShowSheetCriteriaSelectionDialog()
        {
            // Nothing happens when the active workbook has no task pane.
            this.TaskPaneViewModel?.ReportFiltersViewModel.ShowFilterSelection();
        }

        /// <summary>Makes copies of the active report, one for each element the user chooses.</summary>
        public void ShowRepeatingReportsDialog()
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            IWorksheetClient worksheetClient = workbookClient?.GetActiveWorksheetClient();
            Document document = workbookClient == null ? null : this.DocumentManager.GetDocument(workbookClient);
            // The definition is null when there is no worksheet, no document, no matching sheet,
            // or a sheet without a ReportSheetDefinition. All of these end the command.
            ReportSheetDefinition sheetDefinition = worksheetClient == null ? null : document?.GetSheet(worksheetClient.GetSheetId())?.GetDefinition<ReportSheetDefinition>();
            if (sheetDefinition == null)
            {
                return;
            }

            DataSession dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);

            // Element types already used as filters of the sheet cannot repeat the report.
            IEnumerable<ReportElementType> excludedTypes = sheetDefinition.Criteria?
                .GetElementIdentities(dataSession.DataInstance, ReportElementFilterOptions.None)
                .Select(i => i.ElementType)
                .Distinct()
                .ToList() ?? new List<ReportElementType>();

            // The selection from the dialog goes to RepeatingReportService.Create as returned,
            // together with the sheet's document.
            RepeatingReportSelectionResult selection = this.ApplicationClient.RepeatingReportClient.GetSelection(dataSession, worksheetClient.SheetName, excludedTypes);
            new RepeatingReportService(dataSession, this.ApplicationClient, this.DocumentManager, this.applicationViewModel.RefreshRunner)
                .Create(workbookClient, worksheetClient, selection, document);
        }

        #endregion

        #region Report groups

        /// <summary>
        /// Used both for the ribbon and for the document properties dialog flags.
        /// </summary>
        public bool AreReportGroupsSupported() => this.applicationViewModel?.AreFeaturesSupported(ProductFeatures.ReportGroups) ?? false;

        /// <summary>Makes a report group of the elements of the selected rows or columns.</summary>
        public void CreateReportGroup(UserActionOrigin origin)
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            if (workbookClient == null)
            {
                return;
            }

            DataSession dataSession = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity);
            // The service gets the data session's element result provider and the shared
            // ReportHierarchyService of the application view model.
            var service = new CreateReportGroupService(this.applicationViewModel.ApplicationSession, workbookClient, new ReportElementResultProvider(dataSession), this.applicationViewModel.ReportHierarchyService);
            // The selection is copied once with ToList so that Validate sees a fixed list.
            IEnumerable<ILocationInfo> locations = this.ApplicationClient.LocationProvider.GetSelectedLocations().ToList();
            RuleResult result = service.Validate(locations);
            // On a failed validation the error is shown and nothing is recorded or changed;
            // telemetry is tracked only for a group that is actually created.
            if (!result.IsValid)
            {
                this.ApplicationClient.DialogClient.ShowError(result.ErrorMessage);
                return;
            }

            this.applicationViewModel.ApplicationSession.TrackFeatureTelemetry(origin, FeatureUse.CreateReportGroup);
            // The group is created through ExecuteWithoutFormatting, the same wrapper used by
            // paste and by keep or remove only, and then the report-group buttons are invalidated.
            this.applicationViewModel.ReportHighlightViewModel.ExecuteWithoutFormatting(workbookClient, service.Execute);
            this.ApplicationClient.RibbonClient.InvalidateReportGroupButtons();
        }

        /// <summary>Shows the report groups of the active workbook.</summary>
        public void ShowManageGroupsDialog()
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            if (workbookClient != null)
            {
                // The dialog works on the whole workbook; without an active workbook nothing
                // opens.
                this.manageGroupsClient.ShowDialog(workbookClient);
            }
        }

        /// <summary>Updates the report groups on the selected sheets.</summary>
        public void UpdateGroups(UserActionOrigin origin)
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            if (workbookClient == null)
            {
                return;
            }

            this.applicationViewModel.ApplicationSession.TrackFeatureTelemetry(origin, FeatureUse.UpdateGroupsInSelectedSheets);
            // Groups are updated on every selected worksheet, not only the active one.
            this.applicationViewModel.UpdateReportGroups(workbookClient, workbookClient.SelectedWorksheetClients);
        }

        #endregion

        #region Elements

        /// <summary>
        /// Unlike the three apply commands below, this one records no telemetry. Without a task
        /// pane it returns a completed task.
        /// </summary>
        public Task ApplyToSelection() => this.TaskPaneViewModel?.ReportElementsViewModel.Apply() ?? Task.CompletedTask;

        public Task ApplyAndExpand()
        {
            // Telemetry is recorded with the Ribbon origin before the task pane is looked up, so
            // it is recorded even when no task pane exists.
            this.applicationViewModel.ApplicationSession.TrackFeatureTelemetry(UserActionOrigin.Ribbon, FeatureUse.ApplyAndExpand);
            return this.TaskPaneViewModel?.ReportElementsViewModel.ApplyAndExpand() ?? Task.CompletedTask;
        }

        public Task ApplyImmediateDescendantsAsGroup()
        {
            this.applicationViewModel.ApplicationSession.TrackFeatureTelemetry(UserActionOrigin.Ribbon, FeatureUse.ApplyImmediateChildrenAsAGroup);
            return this.TaskPaneViewModel?.ReportElementsViewModel.ApplyImmediateDescendantsAsGroup() ?? Task.CompletedTask;
        }

        public Task ApplySiblingsAsGroup()
        {
            this.applicationViewModel.ApplicationSession.TrackFeatureTelemetry(UserActionOrigin.Ribbon, FeatureUse.ApplySelectionAsAGroup);
            return this.TaskPaneViewModel?.ReportElementsViewModel.ApplySiblingsAsGroup() ?? Task.CompletedTask;
        }

        /// <summary>Shows the find and replace pane of the active workbook.</summary>
        public void ShowFindReplaceDialog(FindReplaceViewMode viewMode)
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            if (workbookClient != null)
            {
                this.findReplaceClient.ShowDialog(workbookClient.Identity, viewMode);
            }
        }

        /// <summary>Copies (or cuts) the report definition of the selection; false when it cannot be copied.</summary>
        public bool CopyReportDefinition(bool isCutOperation)
        {
            // Returns false without touching the clipboard when the view model is unset or
            // RibbonState does not allow editing the reporting document.
            if (this.applicationViewModel == null || !(this.RibbonState?.CanEditReportingDocument ?? false))
            {
                return false;
            }

            var service = new CopyDefinitionService(this.ApplicationClient, this.applicationViewModel.ApplicationSession, this.clipboardClient);
            IEnumerable<ILocationInfo> locations = this.ApplicationClient.LocationProvider.GetSelectedLocations().ToList();
            // The cut flag is passed both to the check and to the copy, so a cut can be refused
            // where a copy would be allowed.
            if (!service.CanCopy(locations, isCutOperation))
            {
                return false;
            }

            service.Copy(isCutOperation);
            // Only the paste button is invalidated, so CanPasteReportDefinition is asked again
            // with the new clipboard content.
            this.ApplicationClient.RibbonClient.InvalidatePasteButton();
            return true;
        }

        /// <summary>Pastes the copied report definition onto the selection.</summary>
        public void PasteReportDefinition()
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            // Before SetApplicationViewModel the clipboard client is null, but
            // ActiveWorkbookClient is then null too, so the || stops before IsEmpty is read.
            if (workbookClient == null || this.clipboardClient.IsEmpty)
            {
                return;
            }

            // The clipboard data is read before validation, because Validate checks the selection
            // against what was copied.
            CopyDefinitionInfo info = this.clipboardClient.ReadData();
            IEnumerable<ILocationInfo> locations = this.ApplicationClient.LocationProvider.GetSelectedLocations().ToList();
            var service = new PasteDefinitionService(workbookClient, this.applicationViewModel.ApplicationSession, this.ApplicationClient, this.clipboardClient);
            RuleResult result = service.Validate(locations, info);
            if (!result.IsValid)
            {
                this.ApplicationClient.DialogClient.ShowError(result.ErrorMessage);
                return;
            }

            // The lambda captures the same info and locations that were validated, so the paste
            // uses exactly that snapshot.
            this.applicationViewModel.ReportHighlightViewModel.ExecuteWithoutFormatting(workbookClient, () => service.Paste(info, locations));
            this.ApplicationClient.RibbonClient.InvalidateAllControls();
        }

        /// <summary>
        /// Paste is enabled only with a clipboard client, non-empty clipboard content, and an
        /// editable active reporting sheet.
        /// </summary>
        public bool CanPasteReportDefinition() =>
            this.clipboardClient != null && !this.clipboardClient.IsEmpty && (this.RibbonState?.CanEditActiveReportingSheet ?? false);

        /// <summary>Copies or moves the selected reports to another place.</summary>
        public void ShowCopyMoveSheetDialog()
        {
            // The copy or move handler runs through ExecuteWithoutFormatting for the active
            // workbook.
            this.applicationViewModel.ReportHighlightViewModel.ExecuteWithoutFormatting(this.ActiveWorkbookClient, () =>
            {
                CopyMoveSheetHandler.StartCopyMoveSheet(this.ApplicationClient, this.ApplicationClient.DialogClient, this.applicationViewModel.CopyMoveSheetService, this.applicationViewModel.ApplicationDataStorage);
            });
        }

        #endregion

        #region Help

        /// <summary>Opens the online help.</summary>
        public void OpenOnlineHelp()
        {
            string helpUrl = Common.Strings.OfficeConnectHelpUrl;
            // Only a string that parses as an absolute URI is passed to Process.Start; anything
            // else shows a message instead.
            if (Uri.TryCreate(helpUrl, UriKind.Absolute, out _))
            {
                Process.Start(helpUrl);
            }
            else
            {
                ApplicationMessageBox.Show(Common.Strings.OfficeConnectHelpNotValid);
            }
        }

        /// <summary>Looks for a newer version of the product and installs it.</summary>
        public void CheckForUpdates()
        {
            // Returns quietly when SetApplicationUpdater was never called.
            if (this.applicationUpdater == null)
            {
                return;
            }

            // A forced check tells the user itself when no update is found.
            this.applicationUpdater.Update(true);
        }

        public void ShowAbout()
        {
            // No null guard: ApplicationClient requires the application view model.
            this.ApplicationClient.DialogClient.ShowAboutForm();
        }

        /// <summary>Shows what the report document of the active workbook holds.</summary>
        public void ShowDocumentInfo()
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            if (workbookClient == null)
            {
                return;
            }

            // The document info is read synchronously. When it is null nothing is shown; otherwise
            // it is rendered to HTML and opened through ShowHtml.
            DocumentInformation information = new DocumentInfoClient(this.DocumentManager).GetDocumentInfo(workbookClient).GetAwaiter().GetResult();
            if (information != null)
            {
                ShowHtml(information.ToHtml());
            }
        }

        #endregion

        #region Debug

        /// <summary>Shows the XML of the active workbook's document.</summary>
        public void ShowDocumentXml()
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            Document document = workbookClient == null ? null : this.DocumentManager.GetDocument(workbookClient);
            if (document == null)
            {
                return;
            }

            var builder = new StringBuilder();
            // The writer is disposed at the end of the using block, which flushes it, before the
            // builder is read; reading inside the block could miss buffered output.
            using (XmlWriter writer = XmlWriter.Create(builder, new XmlWriterSettings { Indent = true }))
            {
                document.SerializeToXmlWithSheetDefinitions(writer);
            }

            // The file name comes from the document Id, so repeated calls for the same document
            // overwrite one temporary file.
            string path = Path.Combine(Path.GetTempPath(), document.Id + ".xml");
            File.WriteAllText(path, builder.ToString());
            // Process.Start opens the written file with whatever the shell associates with .xml.
            Process.Start(path);
        }

        /// <summary>Makes the sheets that the add-in keeps hidden in the active workbook visible again.</summary>
        public async Task RestoreHiddenSheetsAsync()
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            if (workbookClient == null)
            {
                return;
            }

            // One hidden sheet per location category is looked up by the workbook's full name;
            // categories without one are skipped.
            foreach (LocationCategory category in workbookClient.LocationCategories)
            {
                IWorksheetClientAsync hiddenSheet = await this.ApplicationClient.HiddenSheetClient.GetHiddenSheetAsync(workbookClient.FullName, category, false).ConfigureAwait(false);
                if (hiddenSheet != null)
                {
                    // Sheets are made visible one after another, each awaited before the next
                    // category is looked up.
                    await hiddenSheet.SetSheetVisibilityAsync(SheetVisibility.Visible).ConfigureAwait(false);
                }
            }
        }

        #endregion

        private static void ShowHtml(string html)
        {
            // The "N" format gives 32 hex digits without hyphens, so each call writes a new file
            // instead of reusing one.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(path, html);
            Process.Start(path);
        }

        private async Task Refresh(Func<IWorkbookClient, Task> refresh)
        {
            // Shared by the four refresh commands: with no active workbook neither the refresh nor
            // the button invalidation runs.
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            if (workbookClient == null)
            {
                return;
            }

            await refresh(workbookClient).ConfigureAwait(false);
            // Only the refresh buttons are invalidated after the refresh completes; if the refresh
            // throws, this line is not reached.
            this.ApplicationClient.RibbonClient.InvalidateAllRefreshButtons();
        }

        private void Explore(UserActionOrigin origin, FeatureUse feature, Action<IExploreViewModel> action)
        {
            // Telemetry is recorded before the action runs, so it is also recorded when the
            // explore action does nothing.
            this.applicationViewModel.ApplicationSession.TrackFeatureTelemetry(origin, feature);
            action(this.applicationViewModel.ExploreViewModel);
        }

        private void KeepOrRemoveOnly(UserActionOrigin origin, bool keep)
        {
            // When no context can be built, nothing is recorded and nothing changes.
            HierarchyContext context = this.GetHierarchyContext();
            if (context == null)
            {
                return;
            }

            this.applicationViewModel.ApplicationSession.TrackFeatureTelemetry(origin, keep ? FeatureUse.KeepOnly : FeatureUse.RemoveOnly);
            ReportHierarchyService service = this.CreateHierarchyService(context);
            // This overload of ExecuteWithoutFormatting takes the worksheet client as well. The
            // lambda captures keep to choose between the two service calls.
            this.applicationViewModel.ReportHighlightViewModel.ExecuteWithoutFormatting(context.WorkbookClient, context.WorksheetClient, () =>
            {
                if (keep)
                {
                    service.KeepOnly(this.ApplicationClient, context.Session, this.applicationViewModel.RefreshRunner, context.WorkbookClient, context.Document, context.Sheet, context.WorksheetClient, context.Locations);
                }
                else
                {
                    service.RemoveOnly(this.ApplicationClient, context.Session, this.applicationViewModel.RefreshRunner, context.WorkbookClient, context.Document, context.Sheet, context.WorksheetClient, context.Locations);
                }
            });
        }

        private ReportHierarchyService CreateHierarchyService(HierarchyContext context)
        {
            // A new service is built for each check or command, using the workbook's
            // LocationManager and the application client's settings provider.
            return new ReportHierarchyService(this.DocumentManager, context.WorkbookClient.LocationManager, this.ApplicationClient.SettingsProvider);
        }

        private HierarchyContext GetHierarchyContext()
        {
            IWorkbookClient workbookClient = this.ActiveWorkbookClient;
            IWorksheetClient worksheetClient = workbookClient?.GetActiveWorksheetClient();
            Document document = workbookClient == null ? null : this.DocumentManager.GetDocument(workbookClient);
            // The sheet is looked up only for a worksheet flagged as a reporting sheet, so
            // GetSheetId is never asked of other sheets.
            Sheet sheet = worksheetClient == null || !worksheetClient.IsReportingSheet ? null : document?.GetSheet(worksheetClient.GetSheetId());
            ReportSheetDefinition sheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();
            // This dereferences ApplicationClient, so building a context requires the application
            // view model. The selection may be null or empty, and both lead to a null context.
            List<ILocationInfo> locations = this.ApplicationClient.LocationProvider.GetSelectedLocations()?.ToList();
            // A non-null definition implies a worksheet client and therefore a workbook client, so
            // workbookClient is not null when ContainsLocation is reached. Every selected location
            // must belong to the workbook's location manager.
            if (sheetDefinition == null || locations.IsNullOrEmpty() || !workbookClient.LocationManager.ContainsLocation(locations))
            {
                return null;
            }

            // The context bundles everything a keep or remove only call needs, including the
            // workbook's data session, so the check and the command read the same pieces.
            return new HierarchyContext
            {
                WorkbookClient = workbookClient,
                WorksheetClient = worksheetClient,
                Document = document,
                Sheet = sheet,
                SheetDefinition = sheetDefinition,
                Session = this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity),
                Locations = locations
            };
        }

        /// <summary>
        /// The parts of the active workbook that a hierarchy command acts on.
        /// </summary>
        private sealed class HierarchyContext
        {
            public IWorkbookClient WorkbookClient { get; set; }

            public IWorksheetClient WorksheetClient { get; set; }

            public Document Document { get; set; }

            public Sheet Sheet { get; set; }

            public ReportSheetDefinition SheetDefinition { get; set; }

            /// <summary>
            /// The data session of the workbook, taken from the application session when the
            /// context is built.
            /// </summary>
            public DataSession Session { get; set; }

            /// <summary>
            /// The selected locations as a list already checked to be non-empty and known to the
            /// workbook's location manager.
            /// </summary>
            public IEnumerable<ILocationInfo> Locations { get; set; }
        }
    }
}
