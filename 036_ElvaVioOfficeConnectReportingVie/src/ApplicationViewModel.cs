/*
 * Coordinates the reporting side of the spreadsheet add-in, reacting to session, document,
 * location, refresh and shared-session events by loading documents, managing one task pane per
 * workbook and invalidating ribbon controls. The constructor subscribes every handler, so the
 * class works through events once it is built. A login builds the supported feature set and
 * coordinate actions from the data adapter manager. It then loads documents for all open workbooks
 * and prepares the active workbook's pane, and a logout tears all of that down through CleanUp.
 * Task panes are keyed by workbook Identity in ElementsTaskPaneContainerClient, which most members
 * consult before acting. Several asynchronous calls are waited on synchronously with
 * GetAwaiter().GetResult(), so those members block the calling thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ElvaVio.Common;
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
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using CoordinatePivotService = ElvaVio.OfficeConnect.Reporting.Operations.CoordinatePivotService;
using ElementResultCompletedEventArgs = ElvaVio.OfficeConnect.Reporting.Controller.ElementResultCompletedEventArgs;
using ICoordinatePivotService = ElvaVio.OfficeConnect.Reporting.Operations.ICoordinatePivotService;
using IShowDetailService = ElvaVio.OfficeConnect.Reporting.Operations.IShowDetailService;
using UpdateLocationsService = ElvaVio.OfficeConnect.Reporting.Services.UpdateLocationsService;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Holds no per-workbook state of its own; per-workbook state lives in the task pane container,
    /// the application session's data sessions and the document manager, and this class routes
    /// events between them.
    /// </summary>
    public class ApplicationViewModel : IApplicationViewModel
    {
        private readonly ICellReferenceInfoDataSource cellReferenceInfoDataSource;
        private readonly ILogOnViewModel logOnViewModel;
        private readonly IFindReplaceClient findReplaceClient;
        private readonly IManageGroupsClient manageGroupsClient;
        /// <summary>
        /// Built in the constructor from the find/replace and manage-groups clients; CleanUp
        /// unregisters both of them again.
        /// </summary>
        private readonly ModelessDialogsClient modelessDialogsClient;
        private readonly IReportMessageClient reportMessageClient;
        private readonly DataAdapterManager dataAdapterManager;
        /// <summary>
        /// Created and registered in the constructor and never unregistered in this class.
        /// </summary>
        private readonly DocumentEventListenerClientCore documentEventListenerClient;
        private readonly IDataAccessClient dataAccessClient;
        private readonly ICoordinateActionClientFactory coordinateActionClientFactory;
        /// <summary>
        /// Null until a login builds it in ApplicationSessionAuthenticationStatusChanged, and set
        /// back to null by CleanUp, so CoordinateActionsClient returns null whenever no login has
        /// completed.
        /// </summary>
        private CoordinateActionsClient coordinateActionsClient;

        /// <summary>
        /// Every dependency except session, coordinateActionClientFactory and sheetStatusClient is
        /// checked with Throw.IfNull, which throws before any event is subscribed.
        /// </summary>
        public ApplicationViewModel(
            ApplicationSession session,
            RibbonViewModel ribbonViewModel,
            ISpreadsheetApplicationClient applicationClient,
            ITaskPaneContainerClient<TaskPaneViewModel> elementsTaskPaneContainerClient,
            IReportMessageClient reportMessageClient,
            ILogOnViewModel logOnViewModel,
            IFindReplaceClient findReplaceClient,
            IManageGroupsClient manageGroupsClient,
            IReportHighlightViewModel reportHighlightViewModel,
            DataAdapterManager dataAdapterManager,
            ICellReferenceInfoDataSource cellReferenceInfoDataSource,
            IRefreshRunner refreshRunner,
            ILocationManager locationManager,
            IWorkbookStatusClient sheetStatusClient,
            IApplicationDataStorage applicationDataStorage,
            IDataAccessClient dataAccessClient,
            ICoordinateActionClientFactory coordinateActionClientFactory)
        {
            this.ApplicationSession = session;
            this.coordinateActionClientFactory = coordinateActionClientFactory;
            this.RibbonViewModel = Throw.IfNull(ribbonViewModel, nameof(ribbonViewModel));
            this.ApplicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.ElementsTaskPaneContainerClient = Throw.IfNull(elementsTaskPaneContainerClient, nameof(elementsTaskPaneContainerClient));
            this.logOnViewModel = Throw.IfNull(logOnViewModel, nameof(logOnViewModel));
            this.reportMessageClient = Throw.IfNull(reportMessageClient, nameof(reportMessageClient));
            this.findReplaceClient = Throw.IfNull(findReplaceClient, nameof(findReplaceClient));
            this.manageGroupsClient = Throw.IfNull(manageGroupsClient, nameof(manageGroupsClient));
            this.ReportHighlightViewModel = Throw.IfNull(reportHighlightViewModel, nameof(reportHighlightViewModel));
            this.RefreshRunner = Throw.IfNull(refreshRunner, nameof(refreshRunner));
            this.dataAdapterManager = Throw.IfNull(dataAdapterManager, nameof(dataAdapterManager));
            this.cellReferenceInfoDataSource = Throw.IfNull(cellReferenceInfoDataSource, nameof(cellReferenceInfoDataSource));
            this.LocationManager = Throw.IfNull(locationManager, nameof(locationManager));
            this.ApplicationDataStorage = Throw.IfNull(applicationDataStorage, nameof(applicationDataStorage));

            // Must follow the assignments above, because it reads ApplicationClient and
            // ApplicationDataStorage from the properties just set.
            this.documentEventListenerClient = new DocumentEventListenerClientCore(this.ApplicationSession.DocumentManager, this.ApplicationClient, this.ApplicationDataStorage, sheetStatusClient);
            this.ApplicationSettings = applicationClient.ApplicationSettings;

#pragma warning disable CS0618 // Type or member is obsolete
            this.ExploreViewModel = new ExploreViewModel(this.ApplicationClient, this.ApplicationSession, this, this.RefreshRunner, this.ReportHighlightViewModel);
#pragma warning restore CS0618 // Type or member is obsolete
            // One SetValuesService instance is passed to SetValuesHelper twice, once as the
            // concrete service and once through the SetValuesInfoProvider property, so both
            // arguments refer to the same object.
            SetValuesService setValuesInfoProvider = new SetValuesService(this.ApplicationSession.DocumentManager, this.ApplicationSession, new ReportCellProvider(), new SetValuesCoreServicesFactory(this.ApplicationSession, this.ApplicationClient), this.ApplicationClient);
            this.modelessDialogsClient = new ModelessDialogsClient(this.findReplaceClient, this.manageGroupsClient);
            this.SetValuesInfoProvider = setValuesInfoProvider;
            this.SetValuesHelper = new SetValuesHelper(this.ApplicationClient, setValuesInfoProvider, this.SetValuesInfoProvider, this, refreshRunner, reportMessageClient, this.modelessDialogsClient);
            // Assigned before ShowDetailService is built on the next line, which receives it.
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
            this.ShowDetailService = new ShowDetailService(this.ApplicationSession, this.ApplicationClient, this.dataAccessClient, MenuState.ShowDetailsActionId);
            // Detail retrieval and refresh (subscribed at the end) share the same start and
            // completion handlers; UpdatingDataStarted tells them apart by the sender's type.
            this.ShowDetailService.RetrievingDetailsStarted += this.UpdatingDataStarted;
            this.ShowDetailService.RetrievingDetailsCompleted += this.UpdatingDataCompleted;
            // This subscription drives the whole login and logout flow handled in
            // ApplicationSessionAuthenticationStatusChanged.
            this.ApplicationSession.AuthenticationStatusChanged += this.ApplicationSessionAuthenticationStatusChanged;
            this.logOnViewModel.LogOffStarted += this.LogOnViewModelLogOffStarted;
            this.ApplicationSession.DocumentManager.DocumentChanged += this.OnDocumentChanged;
            this.documentEventListenerClient.RegisterEvents();
            this.ApplicationSession.GetElementsStarted += this.GetElementsStarted;
            this.ApplicationSession.ElementResultCompleted += this.ElementResultCompleted;
            SharedSessionData.Instance.SheetTypeChanged += this.SheetTypeChanged;
            SharedSessionData.Instance.ActiveTaskPaneChanged += this.ActiveTaskPaneChanged;
            SharedSessionData.Instance.LoggedOut += this.LoggedOut;
            this.LocationManager.LocationsChanged += this.LocationsChanged;
            this.RefreshRunner.RefreshStarted += this.UpdatingDataStarted;
            this.RefreshRunner.RefreshCompleted += this.UpdatingDataCompleted;
        }

        public ILocationManager LocationManager { get; }

        public ApplicationSession ApplicationSession { get; }

        public ISpreadsheetApplicationClient ApplicationClient { get; }

        public ICoordinateActionsClient CoordinateActionsClient => this.coordinateActionsClient;

        /// <summary>
        /// Returns a new service on every read, so callers should not expect state to carry over
        /// between reads.
        /// </summary>
        public ICopyMoveSheetService CopyMoveSheetService
        {
            get
            {
                return new CopyMoveSheetService(this.ApplicationSession, this.ApplicationClient, this.LocationManager, this.ApplicationSession.DocumentManager);
            }
        }

        /// <summary>
        /// Like CopyMoveSheetService, builds a new instance on each access.
        /// </summary>
        public IReportHierarchyService ReportHierarchyService
        {
            get
            {
                return new ReportHierarchyService(this.ApplicationSession.DocumentManager, this.LocationManager, this.ApplicationClient.SettingsProvider);
            }
        }

        public ITaskPaneContainerClient<TaskPaneViewModel> ElementsTaskPaneContainerClient { get; }

#pragma warning disable CS0618 // Type or member is obsolete
        public RibbonViewModel RibbonViewModel { get; }
#pragma warning restore CS0618 // Type or member is obsolete

        [Obsolete("This functionality is moved to ExploreViewModel and will is to be treated as [Not Supported].")]
        public IExploreViewModel ExploreViewModel { get; }

        public IReportHighlightViewModel ReportHighlightViewModel { get; }

        public IApplicationDataStorage ApplicationDataStorage { get; }

        public IRefreshRunner RefreshRunner { get; }

        public IShowDetailService ShowDetailService { get; }

        [Obsolete("Set Values Enabled Flag has moved to SetValuesEnabledFlagService.")]
        public ISetValuesInfoProvider SetValuesInfoProvider { get; }

        /// <summary>
        /// Built fresh on each access from the current client, session and refresh runner.
        /// </summary>
        public ICoordinatePivotService CoordinatePivotService
        {
            get
            {
                return new CoordinatePivotService(this.ApplicationClient, this.ApplicationSession, this.RefreshRunner);
            }
        }

        public IApplicationSettings ApplicationSettings { get; }

        public ISetValuesHelper SetValuesHelper { get; }

        /// <summary>
        /// This initial combination is reused by CleanUp after logout; keep the two in step if
        /// either changes.
        /// </summary>
        public ProductFeatures SupportedFeatures { get; private set; } = ProductFeatures.ReportPlanning | ProductFeatures.FormattingExceptions | ProductFeatures.ReportGroups | ProductFeatures.ReportActions | ProductFeatures.ReportLabels | ProductFeatures.PlanningClassification;

        /// <summary>
        /// A new operation object is created on each read.
        /// </summary>
        public IApplyReportPartContentAsync<ReportLabel> ApplyReportLabelOperation =>
            new ApplyReportLabelOperation(this.ApplicationClient, this.ApplicationSession.DocumentManager, this.dataAccessClient, this.ApplicationClient.LocationProvider);

        /// <summary>
        /// Does nothing when no workbook is active; otherwise shows or hides the active workbook's
        /// pane with the change persisted.
        /// </summary>
        public void SetTaskPaneVisibility(bool show)
        {
            if (!this.ApplicationClient.HasActiveWorkbook)
            {
                return;
            }

            IWorkbookClient workbookClient = this.ApplicationClient.GetActiveWorkbookClient();
            Identity workbookIdentity = workbookClient.Identity;
            this.SetTaskPaneVisibility(workbookIdentity, show, true);
        }

        /// <summary>
        /// Invalidates the update-elements and report-group buttons so the ribbon can redraw them
        /// while elements are being fetched.
        /// </summary>
        private void GetElementsStarted(object sender, DataInstanceEventArgs e)
        {
            Logger.WriteVerbose("GetElementsStarted has begun for instance " + e.Instance.Name);
            this.ApplicationClient.RibbonClient.InvalidateUpdateElementsButton();
            this.ApplicationClient.RibbonClient.InvalidateReportGroupButtons();
            Logger.WriteVerbose("GetElementsStarted has ended for instance " + e.Instance.Name);
        }

        /// <summary>
        /// Non-definitive results are ignored. For a definitive one, each open workbook is matched
        /// to the finished data instance through its document, then the report date is checked and
        /// the pane may be hidden.
        /// </summary>
        private void ElementResultCompleted(object sender, ElementResultCompletedEventArgs e)
        {
            Logger.WriteVerbose("ElementResultCompleted has begun for instance " + e.Instance.Name);
            if (!e.IsDefinitiveResult)
            {
                return;
            }

            this.ApplicationClient.RibbonClient.InvalidateUpdateElementsButton();
            this.ApplicationClient.RibbonClient.InvalidateReportGroupButtons();

            foreach (IWorkbookClient workbookClient in this.ApplicationClient.GetAllOpenContainerClients())
            {
                // If TryExecute fails, the whole condition is false and the workbook is skipped;
                // Guid.Empty is only the value before the lambda runs.
                Guid documentId = Guid.Empty;
                if (this.ApplicationClient.TryExecute(() => documentId = workbookClient.GetDocumentId()) &&
                    this.ApplicationSession.DocumentManager.TryGet(documentId, out Document document) &&
                    document.GetFirstDataInstanceIdentity() == e.Instance.Id)
                {
                    DataSession dataSession = this.ApplicationSession.GetDataSession(workbookClient.Identity);
                    // Blocks on the asynchronous calendar check. A non-empty message activates the
                    // workbook first, so the dialog is shown for that workbook.
                    string message = dataSession.CalendarManager.EnsureReportDateIsValidAsync(document).GetAwaiter().GetResult();
                    if (!string.IsNullOrEmpty(message))
                    {
                        workbookClient.Activate();
                        workbookClient.DialogClient.ShowMessage(message);
                    }

                    // Example: a failed result whose exception is a DataAdapterException hides the
                    // pane and passes the exception on. An invalid session with no data also hides
                    // the pane, but if e.Exception is null, HandleGetElementsException does
                    // nothing further.
                    if ((!dataSession.IsValid && !dataSession.HasData) || (!e.Success && e.Exception is DataAdapterException))
                    {
                        this.SetTaskPaneVisibility(workbookClient.Identity, false, true);
                        this.HandleGetElementsException(e.Exception, workbookClient.Identity);
                    }
                }
            }

            Logger.WriteVerbose("ElementResultCompleted has ended for instance " + e.Instance.Name);
        }

        /// <summary>
        /// Static and independent of any instance. It restricts ServicePointManager to TLS 1.2 and
        /// 1.3 for connections opened afterwards.
        /// </summary>
        public static void Startup()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            
            //// Allow the reporting assembly to determine whether
            //// the shared session data is present.
            SharedSessionData.Instance.IsReportingLoaded = true;
        }

        /// <summary>
        /// workbookClient is required even when there is nothing to show; null or empty messages
        /// return without contacting the message client.
        /// </summary>
        public void ShowMessages(IEnumerable<ResultMessage> messages, IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            if (!messages.IsNullOrEmpty())
            {
                // Each ResultMessage is wrapped in a ReportMessage, and the returned task is
                // passed to ThrowIfFaulted rather than awaited.
                this.reportMessageClient.DisplayMessages(workbookClient, messages.Select(m => new ReportMessage(m))).ThrowIfFaulted();
            }
        }

        public bool IsWorkbookMissingDocument(IWorkbookClient workbookClient)
        {
            return this.ApplicationDataStorage.IsWorkbookMissingDocument(workbookClient);
        }

        public bool IsRetrievingDetails(IWorkbookClient workbookClient)
        {
            return this.ShowDetailService.IsRetrievingDetails(workbookClient);
        }

        /// <summary>
        /// Requires every requested flag. Example: with SupportedFeatures = ReportPlanning |
        /// ReportGroups, asking for ReportGroups | ReportLabels ANDs to ReportGroups, which differs
        /// from the request, so the result is false. Asking for no flags (zero) returns true.
        /// </summary>
        public bool AreFeaturesSupported(ProductFeatures features)
        {
            return (this.SupportedFeatures & features) == features;
        }

        public void LoadDocument(IWorkbookClient workbookClient)
        {
            this.LoadDocument(workbookClient, this.ApplicationDataStorage);
        }

        /// <summary>
        /// applicationDataStorage is checked with Throw.IfNull and workbookClient with an explicit
        /// ArgumentNullException, both before anything is loaded.
        /// </summary>
        public void LoadDocument(IWorkbookClient workbookClient, IApplicationDataStorage applicationDataStorage)
        {
            Throw.IfNull(applicationDataStorage, nameof(applicationDataStorage));
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            // The data instance client is built from the state provider of this workbook's
            // Identity, so the document is loaded against that workbook's data instance.
            LoadDocumentResult result = applicationDataStorage.LoadDocument(workbookClient, new CurrentDataInstanceClient(this.ApplicationSession.GetDataInstanceStateProvider(workbookClient.Identity)));

            // Legacy documents are reported as "< v17". Other unsupported versions are reported as
            // "v" plus the definition version, for example "v18". If the document or its
            // definition is null, the version is null and the text becomes just "v".
            if (result.IsLegacy)
            {
                this.SendDocumentUpgradeTelemetry("< v17");
            }
            else if (!result.IsSupportedVersion)
            {
                int? legacyVersion = result.Document?.GetDefinition<ReportDocumentDefinition>()?.Version;
                this.SendDocumentUpgradeTelemetry(string.Format("v{0}", legacyVersion));
            }

            // During load, document gets marked as dirty, display highlighting then clear dirty flag if the
            // document wasn't dirty before load
            if (result.IsSuccessful)
            {
                // Captured before InvalidateWorkbook, so only dirtiness that existed before the
                // load decides whether the flag survives.
                bool wasDocumentDirty = workbookClient.IsDirty;
#pragma warning disable CS0618 // Type or member is obsolete
                this.ReportHighlightViewModel.InvalidateWorkbook(workbookClient);
#pragma warning restore CS0618 // Type or member is obsolete
                if (!wasDocumentDirty)
                {
                    workbookClient.ClearDirtyFlag();
                }
            }
        }

        /// <summary>
        /// Acts only when a workbook is active and already has a pane; otherwise nothing is
        /// reloaded.
        /// </summary>
        public void ReloadSelectionDefinition()
        {
            if (this.ApplicationClient.HasActiveWorkbook)
            {
                IWorkbookClient client = this.ApplicationClient.GetActiveWorkbookClient();
                Identity identity = client.Identity;
                if (this.ElementsTaskPaneContainerClient.Exists(identity))
                {
                    TaskPaneViewModel viewModel = this.ElementsTaskPaneContainerClient.GetViewModel(identity);
                    viewModel.ReloadSelectionDefinition();
                }
            }
        }

        /// <summary>
        /// Expects an active workbook, since its client is used without a null check. The pane
        /// receives a null sheet when the workbook has no document id, the active sheet has no id,
        /// or the document manager has no such document.
        /// </summary>
        public void SetActiveSheet(bool reloadFilters)
        {
            IWorkbookClient workbookClient = this.ApplicationClient.GetActiveWorkbookClient();
            Identity workbookIdentity = workbookClient.Identity;
            if (this.ElementsTaskPaneContainerClient.Exists(workbookIdentity))
            {
                Sheet sheet = null;

                Guid documentId = workbookClient.GetDocumentId();
                if (documentId != Guid.Empty)
                {
                    Guid sheetId = workbookClient.GetActiveWorksheetClient().GetSheetId();
                    if (sheetId != Guid.Empty)
                    {
                        Document document = this.ApplicationSession.DocumentManager.GetDocument(documentId);
                        if (document != null)
                        {
                            sheet = document.GetSheet(sheetId);
                        }
                    }
                }

                TaskPaneViewModel taskPaneViewModel = this.ElementsTaskPaneContainerClient.GetViewModel(workbookIdentity);
                // Waits synchronously for the pane to switch sheets before visibility and ribbon
                // are updated.
                taskPaneViewModel.SetActiveSheet(sheet, reloadFilters).GetAwaiter().GetResult();
            }

            // Runs even when no pane exists; the overload then returns without changes because it
            // finds no view model.
            this.SetTaskPaneVisibility(workbookIdentity);

            this.ApplicationClient.RibbonClient.InvalidateAllControls();
        }

        /// <summary>
        /// Rejects null explicitly before closing that workbook's message list.
        /// </summary>
        public void CloseMessageList(Identity workbookIdentity)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            this.reportMessageClient.Close(workbookIdentity);
        }

        /// <summary>
        /// Same null rule as CloseMessageList, applied to the manage-groups dialog.
        /// </summary>
        public void CloseManageGroups(Identity workbookIdentity)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            this.manageGroupsClient.Close(workbookIdentity);
        }

        /// <summary>
        /// Login replaces the default features and coordinate actions with the adapter's, seeds
        /// settings, loads every open workbook and prepares the active one. Logout runs CleanUp and
        /// then notifies shared session data. Both paths end by invalidating all ribbon controls.
        /// </summary>
        private void ApplicationSessionAuthenticationStatusChanged(object sender, AuthenticationStatusChangedEventArgs e)
        {
            Logger.WriteVerbose("ApplicationSessionAuthenticationStatusChanged handling in ApplicationViewModel has begun.");
            if (e.IsLoggedIn)
            {
                this.SupportedFeatures = this.dataAdapterManager.GetSupportedFeatures();
                IEnumerable<CoordinateAction> supported = this.dataAdapterManager.GetSupportedCoordinateActions();
                // A new client is built on every login from the adapter's supported actions; the
                // previous one is dropped.
                this.coordinateActionsClient = new CoordinateActionsClient(supported, this.coordinateActionClientFactory);

                IReportSettings settings = this.dataAdapterManager.GetAdapterReportSettings();
                // Adapter defaults are applied only when no settings exist yet, so saved user
                // choices are kept; RoundingDefault is cast straight to the Rounding enum.
                if (!this.ApplicationSettings.DoSettingsExist())
                {
                    this.ApplicationSettings.ClearDataOnSave = settings.ClearDataOnSaveDefault;
                    this.ApplicationSettings.Rounding = (Rounding)settings.RoundingDefault;
                }

                SharedSessionData.Instance.NotifyLogin();

                // Each open workbook is loaded, including ones that already have a pane.
                foreach (IWorkbookClient workbookClient in this.ApplicationClient.GetAllOpenContainerClients())
                {
                    this.LoadDocument(workbookClient);
                }

                if (this.ApplicationClient.HasActiveWorkbook)
                {
                    IWorkbookClient workbookClient = this.ApplicationClient.GetActiveWorkbookClient();
                    Identity identity = workbookClient.Identity;
                    // A pane is added only for an editable workbook without one; AddTaskPane may
                    // still return without creating it when the data session is not valid.
                    if (!this.ElementsTaskPaneContainerClient.Exists(identity) && workbookClient.IsEditable)
                    {
                        this.AddTaskPane(workbookClient);
                    }

                    if (workbookClient.IsEditable)
                    {
                        this.ElementsTaskPaneContainerClient.Show(identity);
                        this.UpdateLocations(workbookClient);
                    }
                    else
                    {
                        // A read-only workbook loses any existing pane instead of showing it.
                        this.ElementsTaskPaneContainerClient.RemoveTaskPane(identity);
                    }

                    // Makes this workbook's data session the active one and syncs the active
                    // sheet.
                    this.SetActiveWorkbook(workbookClient);
                }
            }
            else
            {
                this.CleanUp();
                SharedSessionData.Instance.NotifyLogout();
            }

            this.ApplicationClient.RibbonClient.InvalidateAllControls();
            Logger.WriteVerbose("ApplicationSessionAuthenticationStatusChanged handling in ApplicationViewModel has ended.");
        }

        /// <summary>
        /// Restores the default feature set and drops the coordinate actions client. It then
        /// removes all panes, clears highlighting, closes and unregisters the modeless dialogs and
        /// cleans the message client. Application cleanup and session close come last.
        /// </summary>
        private void CleanUp()
        {
            this.SupportedFeatures = ProductFeatures.ReportPlanning | ProductFeatures.FormattingExceptions | ProductFeatures.ReportGroups | ProductFeatures.ReportActions | ProductFeatures.ReportLabels | ProductFeatures.PlanningClassification;
            this.coordinateActionsClient = null;

            this.ElementsTaskPaneContainerClient.RemoveAll();
#pragma warning disable CS0618 // Type or member is obsolete
            this.ReportHighlightViewModel.ClearAllFormatting();
#pragma warning restore CS0618 // Type or member is obsolete
            this.findReplaceClient.CloseAll();
            this.manageGroupsClient.CloseAll();
            this.modelessDialogsClient.UnregisterClient(this.findReplaceClient);
            this.modelessDialogsClient.UnregisterClient(this.manageGroupsClient);
            this.reportMessageClient.CleanUp();

            this.ApplicationClient.CleanUp();
            this.ApplicationSession.Close();
        }

        /// <summary>
        /// Cancels log-off when a refresh is running, details are being retrieved or set values is
        /// enabled, checked in that order. Only the first matching reason is shown, and
        /// highlighting is cleared only when none applies.
        /// </summary>
        private void LogOnViewModelLogOffStarted(object sender, LogOffStartedEventArgs e)
        {
            if (this.RefreshRunner.IsRefreshInProgress())
            {
                this.ApplicationClient.DialogClient.ShowMessage(Resources.LogOutCanceledActiveRefreshError);
                e.Cancel = true;
                return;
            }

            if (this.ShowDetailService.IsRetrievingDetails())
            {
                this.ApplicationClient.DialogClient.ShowMessage(Resources.LogOutCanceledForShowDetailsError);
                e.Cancel = true;
                return;
            }

            if (this.SetValuesInfoProvider.IsSetValuesEnabled())
            {
                this.ApplicationClient.DialogClient.ShowMessage(Resources.LogOutCanceledActiveSetValuesMessage);
                e.Cancel = true;
                return;
            }

            // Force a reset of the last report highlight range
#pragma warning disable CS0618 // Type or member is obsolete
            this.ReportHighlightViewModel.ClearAllFormatting();
#pragma warning restore CS0618 // Type or member is obsolete
        }

        /// <summary>
        /// Throws on a null workbook or a workbook that already has a pane. It returns silently
        /// when the data session is null or not valid, since `?.IsValid != true` covers both.
        /// </summary>
        public void AddTaskPane(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            Identity workbookIdentity = workbookClient.Identity;
            if (this.ElementsTaskPaneContainerClient.Exists(workbookIdentity))
            {
                throw new ArgumentException("A task pane has already been created for this workbook client.");
            }

            DataSession dataSession = this.ApplicationSession.GetDataSession(workbookIdentity);

            if (dataSession?.IsValid != true)
            {
                return;
            }

            TaskPaneViewModel viewModel = this.ElementsTaskPaneContainerClient.AddTaskPane(workbookIdentity);

            viewModel.DataInstanceChanged += this.TaskPaneViewModelDataInstanceChanged;
            // The handlers close over workbookIdentity, dataSession and workbookClient, so each
            // pane reports to the workbook it was created for.
            viewModel.Error += (sender, e) =>
            {
                this.HandleGetElementsException(e?.Exception, workbookIdentity);
                this.ApplicationClient.RibbonClient.InvalidateAllControls();
            };
            // After the first load, elements are fetched synchronously from server and cache
            // unless a fetch is already running, and any messages are shown.
            viewModel.InitialLoadCompleted += (sender, e) =>
            {
                this.ApplicationClient.RibbonClient.InvalidateAllControls(); //// load datasource, group tooltips update, execute this after load to display new tooltips
                if (dataSession.IsGettingElements)
                {
                    return;
                }

                ReportElementResult result = dataSession.GetElements(GetElementsOption.ServerAndCache);
                ReportResult(result);
            };
            viewModel.ReportElementsLoaded += (sender, e) => ReportResult(e.Result);
            viewModel.UpdatingElementsChanged += (sender, e) => this.ApplicationClient.RibbonClient.InvalidateAllControls();

            //// Setup scenario filter for these sheets, if a data instance is created then disable data instance changing
            if (this.ApplicationSession.DocumentManager.TryGet(workbookClient.GetDocumentId(), out Document document))
            {
                // The data instance is locked when the document's instance is among the session's
                // instances. Reporting workbooks also go through DisableInstanceChanging, which
                // re-checks the document id and pane before locking.
                if (document.FindDataInstance(this.ApplicationSession.GetInstances().DataInstances) != null)
                {
                    viewModel.LockDataInstance();
                }

                if (workbookClient.IsReportingWorkbook)
                {
                    this.DisableInstanceChanging(document.Id, workbookClient, viewModel);
                }
            }

            // A null result or one without messages shows nothing.
            void ReportResult(ReportElementResult result)
            {
                if (result != null && result.Messages.Any())
                {
                    this.ShowMessages(result.Messages, workbookClient);
                }
            }
        }

        /// <summary>
        /// Any data instance change in a pane prunes the session's data sessions to those of open
        /// workbooks.
        /// </summary>
        private void TaskPaneViewModelDataInstanceChanged(object sender, DataInstanceEventArgs e)
        {
            this.InvalidateApplicationSession();
        }

        /// <summary>
        /// Sets this workbook's data session as active, hides the active workbook's pane when its
        /// document is missing, and then syncs the active sheet. Filters are reloaded only when the
        /// data session is valid.
        /// </summary>
        public void SetActiveWorkbook(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            DataSession dataSession = this.ApplicationSession.GetDataSession(workbookClient.Identity);
            this.ApplicationSession.SetActiveDataSession(dataSession);
            if (this.IsWorkbookMissingDocument(workbookClient))
            {
                this.SetTaskPaneVisibility(false);
            }

            this.ApplicationClient.RibbonClient.InvalidateAllControls();

            TimingEventSource.Log.SubEventStarted(EventType.SetActiveWorkbook, EventType.PerformTaskPaneOperation, string.Empty);
            this.SetActiveSheet(dataSession.IsValid);
            TimingEventSource.Log.SubEventCompleted(EventType.SetActiveWorkbook, EventType.PerformTaskPaneOperation, string.Empty);
        }

        /// <summary>
        /// Passes the identities of all open workbooks to the session, which keeps only the data
        /// sessions it finds valid among them.
        /// </summary>
        public void InvalidateApplicationSession()
        {
            IEnumerable<IWorkbookClient> openContainerClients = this.ApplicationClient.GetAllOpenContainerClients();
            this.ApplicationSession.RetainValidDataSessions(openContainerClients.Select(c => c.Identity));
        }

        /// <summary>
        /// Returns false while this workbook is refreshing, has no data session or is fetching
        /// elements; otherwise the update-groups service decides.
        /// </summary>
        public bool CanUpdateReportGroups(IWorkbookClient workbookClient)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            DataSession dataSession = this.ApplicationSession.GetDataSession(workbookClient.Identity);
            if (this.RefreshRunner.IsRefreshInProgress(workbookClient) || dataSession == null || dataSession.IsGettingElements)
            {
                return false;
            }

            var service = new UpdateReportGroupsService(this.ApplicationSession.DocumentManager, dataSession, this.ApplicationClient);

#pragma warning disable AP0001 // Properly dispose Internal IDisposable
            return service.CanUpdateGroups(workbookClient);
#pragma warning restore AP0001 // Properly dispose Internal IDisposable
        }

        /// <summary>
        /// Worksheets whose sheet is unknown to the document or has no report definition are
        /// dropped by the `?? false`. A null document or data session returns silently, while an
        /// empty filtered list shows an error.
        /// </summary>
        public void UpdateReportGroups(IWorkbookClient workbookClient, IEnumerable<IWorksheetClient> worksheets)
        {
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (worksheets == null)
            {
                throw new ArgumentNullException(nameof(worksheets));
            }

            Document document = this.ApplicationSession.DocumentManager.GetDocument(workbookClient);

            if (document == null)
            {
                return;
            }

            DataSession dataSession = this.ApplicationSession.GetDataSession(workbookClient.Identity);
            if (dataSession == null)
            {
                return;
            }

            List<IWorksheetClient> applicableWorksheets = worksheets.Where(s => document.GetSheet(s.GetSheetId())?.GetDefinition<ReportSheetDefinition>()?.HasGroups ?? false).ToList();

            if (applicableWorksheets.Count == 0)
            {
                this.ApplicationClient.DialogClient.ShowError(Resources.NoGroupsUpdateErrorMessage);
                return;
            }

            bool sheetsNotUpdated = false;

            // The update runs with the application busy, screen updates off and report formatting
            // suspended. Any report message sets the flag captured by the closure, and one error
            // is shown after all three wrappers return.
            this.ApplicationClient.ExecuteAsBusy(() =>
            {
                this.ApplicationClient.ExecuteWithoutScreenUpdates(() =>
                {
                    var service = new UpdateReportGroupsService(this.ApplicationSession.DocumentManager, dataSession, this.ApplicationClient, new UpdateLocationsService(workbookClient.LocationManager, this.ApplicationSession.DocumentManager, document));
                    this.ReportHighlightViewModel.ExecuteWithoutFormatting(workbookClient, () =>
                    {
                        IEnumerable<ReportMessage> messages = service.UpdateGroups(workbookClient, new ReportScope(applicableWorksheets.Select(s => s.GetSheetId()))).ReportMessages;
                        if (messages.Any())
                        {
                            sheetsNotUpdated = true;
                        }
                    });
                });
            });

            if (sheetsNotUpdated)
            {
                this.ApplicationClient.DialogClient.ShowError(Strings.CantUpdateAllGroupsOnSheet);
            }
        }

        /// <summary>
        /// Runs the same formatting update called with true after saving, here with false, and then
        /// waits for the cell reference cleanup keyed by the workbook's full name.
        /// </summary>
        public void OnWorkbookBeforeSave(IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            this.SetValuesHelper.UpdateFormatting(workbookClient, false);
            this.cellReferenceInfoDataSource.CleanUpAsync(workbookClient.FullName).GetAwaiter().GetResult();
        }

        public void OnWorkbookAfterSave(IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            this.SetValuesHelper.UpdateFormatting(workbookClient, true);
        }

        /// <summary>
        /// Blocks until the set-values helper decides; its result is returned as whether the
        /// workbook may close.
        /// </summary>
        public bool CanCloseWorkbook(IWorkbookClient workbookClient)
        {
            Throw.IfNull(workbookClient, nameof(workbookClient));
            return this.SetValuesHelper.HandleSetValuesActiveOnExit(workbookClient).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Only Read changes notify shared session data; other change types are ignored here.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (e.ChangeType == DocumentChangeType.Read)
            {
                SharedSessionData.Instance.NotifySheetTypeChanged();
            }
        }

        /// <summary>
        /// Locks the pane's data instance only when the client is non-null, its document id equals
        /// documentId and a pane exists for it. A null view model is tolerated.
        /// </summary>
        private void DisableInstanceChanging(Guid documentId, IWorkbookClient client, TaskPaneViewModel taskPaneViewModel)
        {
            var identity = client?.Identity;

            if (client != null && documentId.Equals(client.GetDocumentId()) && this.ElementsTaskPaneContainerClient.Exists(identity))
            {
                taskPaneViewModel?.LockDataInstance();
            }
        }

        /// <summary>
        /// Resolves the workbook and its pane from the document id, then leaves the matching checks
        /// to the other overload.
        /// </summary>
        private void DisableInstanceChanging(Guid documentId)
        {
            //// verify that this is the same document as the one in the workbook client
            IWorkbookClient client = this.ApplicationClient.GetContainerClient(documentId);

            //// get taskpane
            TaskPaneViewModel viewModel = this.ElementsTaskPaneContainerClient.GetViewModel(client.Identity);
            this.DisableInstanceChanging(documentId, client, viewModel);
        }

        /// <summary>
        /// Sheets without a ReportSheetDefinition are left unchanged.
        /// </summary>
        private static void MarkReportDefinitionAsDirty(Sheet sheet)
        {
            ReportSheetDefinition reportSheetDef = sheet.GetDefinition<ReportSheetDefinition>();
            if (reportSheetDef != null)
            {
                reportSheetDef.HasChanges = true;
            }
        }

        /// <summary>
        /// The pane's view model decides from the active sheet type, the shared active pane and
        /// whether the pane is visible now. Hide hides it, Show applies the view model's own
        /// IsVisible, and neither change is persisted. Missing view model or active sheet means no
        /// change.
        /// </summary>
        private void SetTaskPaneVisibility(Identity workbookIdentity)
        {
            TaskPaneViewModel viewModel = this.ElementsTaskPaneContainerClient.GetViewModel(workbookIdentity);
            if (viewModel == null)
            {
                return;
            }

            IWorksheetClient activeSheetClient = this.ApplicationClient.GetActiveWorkbookClient()?.GetActiveWorksheetClient();

            if (activeSheetClient == null)
            {
                return;
            }

            VisibilityAction action = viewModel.GetVisibilityAction(activeSheetClient.SheetType, SharedSessionData.Instance.ActiveTaskPane, this.ElementsTaskPaneContainerClient.IsVisible(workbookIdentity));

            switch (action)
            {
                case VisibilityAction.Hide:
                    this.SetTaskPaneVisibility(workbookIdentity, false, false);
                    break;
                case VisibilityAction.Show:
                    this.SetTaskPaneVisibility(workbookIdentity, viewModel.IsVisible, persist: false);
                    break;
                case VisibilityAction.DoNothing:
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the workbook has no pane. persist defaults to true, so only callers
        /// passing false make a temporary change.
        /// </summary>
        private void SetTaskPaneVisibility(Identity workbookIdentity, bool show, bool persist = true)
        {
            if (this.ElementsTaskPaneContainerClient.Exists(workbookIdentity))
            {
                if (show)
                {
                    this.ElementsTaskPaneContainerClient.Show(workbookIdentity, persist);
                }
                else
                {
                    this.ElementsTaskPaneContainerClient.Hide(workbookIdentity, persist);
                }
            }
        }

        /// <summary>
        /// Ignored while logged out. Otherwise it expects an active workbook and re-evaluates its
        /// pane visibility.
        /// </summary>
        private void SheetTypeChanged(object sender, EventArgs e)
        {
            if (!this.logOnViewModel.IsLoggedIn)
            {
                return;
            }

            IWorkbookClient workbookClient = this.ApplicationClient.GetActiveWorkbookClient();
            Identity workbookIdentity = workbookClient.Identity;
            this.SetTaskPaneVisibility(workbookIdentity);
            this.ApplicationClient.RibbonClient.InvalidateAllControls();
        }

        /// <summary>
        /// While logged out, it continues only when the Login pane became active, and then runs the
        /// log-on command first. It then re-evaluates the active workbook's pane, if any, and
        /// refreshes four ribbon buttons.
        /// </summary>
        private void ActiveTaskPaneChanged(object sender, EventArgs e)
        {
            if (!this.logOnViewModel.IsLoggedIn)
            {
                if (SharedSessionData.Instance.ActiveTaskPane == TaskPaneType.Login)
                {
                    this.logOnViewModel.Execute();
                }
                else
                {
                    return;
                }
            }

            IWorkbookClient workbookClient = this.ApplicationClient.GetActiveWorkbookClient();
            if (workbookClient != null)
            {
                Identity workbookIdentity = workbookClient.Identity;
                this.SetTaskPaneVisibility(workbookIdentity);
            }

            this.ApplicationClient.RibbonClient.InvalidateShowTaskPaneButton();
            this.ApplicationClient.RibbonClient.InvalidateShowFiltersButton();
            this.ApplicationClient.RibbonClient.InvalidateShowReviewPaneButton();
            this.ApplicationClient.RibbonClient.InvalidateApplyButton();
        }

        /// <summary>
        /// Runs the log-on command only while logged in, the reverse of ActiveTaskPaneChanged,
        /// which runs it only while logged out.
        /// </summary>
        private void LoggedOut(object sender, EventArgs e)
        {
            Logger.WriteVerbose("Logout has begun.");
            if (this.logOnViewModel.IsLoggedIn)
            {
                this.logOnViewModel.Execute();
                this.ApplicationClient.RibbonClient.InvalidateAllControls();
            }

            Logger.WriteVerbose("Logout has ended.");
        }

        /// <summary>
        /// Handles only spreadsheet location changes while logged in. The workbook is found by book
        /// name, and IsManuallyTriggered is passed on as suppressDocumentManagerEvents.
        /// </summary>
        private void LocationsChanged(object sender, LocationsChangedEventArgs e)
        {
            if (this.ApplicationSession.IsLoggedIn)
            {
                if (!(e is SpreadsheetLocationsChangedEventArgs args))
                {
                    return;
                }

                IWorkbookClient workbookClient = this.ApplicationClient.GetContainerClient(args.BookName);
                this.UpdateLocations(workbookClient, args.SheetName, args.IsManuallyTriggered);
                this.ApplicationClient.RibbonClient.InvalidateCellExplorerButton();
                this.ReloadSelectionDefinition();
            }
        }

        /// <summary>
        /// A null or empty sheetName targets the active sheet. Nothing happens when the workbook
        /// has no document in the document manager.
        /// </summary>
        private void UpdateLocations(IWorkbookClient workbookClient, string sheetName = null, bool suppressDocumentManagerEvents = false)
        {
            Document document = this.ApplicationSession.DocumentManager.GetDocument(workbookClient.GetDocumentId());
            if (document != null)
            {
                var sheetClient = string.IsNullOrEmpty(sheetName) ? workbookClient.GetActiveWorksheetClient() : workbookClient.GetWorksheetClient(sheetName);

                // When locations change we only want to update locations if
                // the worksheet has a definition, since the definition is used to update the
                // locations sheet (e.g., rows need an EntryAxisStyleDefinition),
                // we cannot call UpdateFromSheetLocations if we don't have one.
                if (sheetClient.IsReportingSheet)
                {
                    Sheet sheet = document.GetSheet(sheetClient.GetSheetId());
                    var service = new UpdateLocationsService(workbookClient.LocationManager, this.ApplicationSession.DocumentManager, document, suppressDocumentManagerEvents);
                    Logger.WriteVerbose("LocationsChanged is updating locations for sheet " + sheetName);
                    service.Update(workbookClient.FullName, sheet, true);
                    Logger.WriteVerbose("LocationsChanged has updated locations for sheet " + sheetName);
                }
            }
        }

        /// <summary>
        /// Acts only on a DataAdapterException while logged in. When there are no data instances,
        /// or fewer than two in the flattened tree, it removes the pane and runs the log-on
        /// command. Example: one root with one child counts 2, so nothing happens.
        /// </summary>
        private void HandleGetElementsException(Exception e, Identity workbookIdentity)
        {
            if (e != null && e is DataAdapterException && this.ApplicationSession.IsLoggedIn)
            {
                if (this.ApplicationSession.GetInstances().DataInstances.IsNullOrEmpty() ||
                    this.ApplicationSession.GetInstances().DataInstances.FlattenTree(t => t.Children).Count() < 2)
                {
                    if (this.ElementsTaskPaneContainerClient.Exists(workbookIdentity))
                    {
                        this.ElementsTaskPaneContainerClient.RemoveTaskPane(workbookIdentity);
                    }

                    this.logOnViewModel.Execute();
                }
            }
        }

        /// <summary>
        /// Only detail retrieval invalidates the whole ribbon here; refresh start only marks the
        /// pane as updating.
        /// </summary>
        private void UpdatingDataStarted(object sender, UpdatingDataStatusChangedEventArgs e)
        {
            if (sender is ShowDetailService)
            {
                this.ApplicationClient.RibbonClient.InvalidateAllControls();
            }

            this.SetUpdatingDataState(e.WorkBookIdentity, isDataUpdateInProgress: true);
        }

        private void UpdatingDataCompleted(object sender, UpdatingDataStatusChangedEventArgs e)
        {
            this.SetUpdatingDataState(e.WorkBookIdentity, isDataUpdateInProgress: false);
        }

        /// <summary>
        /// No pane for the identity means the busy state is not recorded anywhere.
        /// </summary>
        private void SetUpdatingDataState(Identity identity, bool isDataUpdateInProgress)
        {
            if (this.ElementsTaskPaneContainerClient.Exists(identity))
            {
                TaskPaneViewModel viewModel = this.ElementsTaskPaneContainerClient.GetViewModel(identity);
                viewModel.SetUpdatingDataState(isDataUpdateInProgress);
            }
        }

        /// <summary>
        /// Reads the active workbook's data session and instance, not necessarily the workbook
        /// being loaded, and stamps the record with the current UTC time.
        /// </summary>
        private void SendDocumentUpgradeTelemetry(string documentVersion)
        {
            Identity workbookIdentity = this.ApplicationClient.GetActiveWorkbookClient().Identity;
            DataSession dataSession = this.ApplicationSession.GetDataSession(workbookIdentity);
            DataInstance dataInstance = dataSession.DataInstance;
            dataSession.TrackTelemetry(
                new TelemetryFeatureData(
                    DateTime.UtcNow,
                    dataInstance.Id.ToString(),
                    CommonStrings.ProductName,
                    documentVersion,
                    FeatureUse.DocumentUpgraded.GetDescription()));
        }
    }
}
