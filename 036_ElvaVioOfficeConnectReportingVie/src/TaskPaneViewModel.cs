/*
 * Drives a reporting task pane: it builds the child view models for the instance drop-down,
 * instance properties, report elements, selection definition and filters, loads the element tree
 * in the background, and turns data-session and service events into property-change notifications
 * and its own events. Elements arrive on one of two paths: straight from the session cache into
 * ReportElementsViewModel, or through IGetElementsService, whose results are applied when the
 * session raises ElementResultCompleted. Instance switches and property edits go through
 * SetDataInstance, which swaps the session's instance, reloads elements and rolls the switch back
 * on failure. Background tasks and event handlers share isUpdatingElements, restoreTreeState and
 * HasInitialLoadCompleted, and the first completed load triggers a one-time reload of the
 * selection definition and filters. CleanUp detaches the handlers that the constructor attaches.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using ElementResultCompletedEventArgs = ElvaVio.OfficeConnect.Reporting.Controller.ElementResultCompletedEventArgs;
using Microsoft.Extensions.DependencyInjection;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Bound views refresh through INotifyPropertyChanged; most setters raise PropertyChanged using
    /// the caller's member name.
    /// </summary>
    public class TaskPaneViewModel : INotifyPropertyChanged
    {
        private int selectedTabIndex;
        /// <summary>
        /// Backs TabsEnabled. SetDataInstance sets it to false, and it becomes true again when a
        /// load finishes, when a load fails in the constructor callback, or when a switch is rolled
        /// back.
        /// </summary>
        private bool tabsEnalbed;
        /// <summary>
        /// Passed to ReportElementsViewModel.UpdateElements. SetDataInstance sets it to false so
        /// the new instance's tree is built without restoring state, and each completed session
        /// result sets it back to true for later updates.
        /// </summary>
        private bool restoreTreeState;
        private bool filtersVisible = true;
        private bool selectionDefinitionVisible = true;
        private bool isInstanceSwitchingEnabled = true;
        private string statusText;
        private string documentLastUpdatedMessage;
        private Sheet activeSheet;
        private bool canEditFilters = true;

        /// <summary>
        /// Guards the check-and-set of HasInitialLoadCompleted in OnElementsLoaded, because the
        /// cache path on a pool thread and the session's completion event can both reach it.
        /// </summary>
        private readonly object syncLock = new object();
        /// <summary>
        /// While this is suppressed, property changes from InstancePropertiesViewModel still write
        /// the document definition but do not start another SetDataInstance.
        /// </summary>
        private readonly Suppression suppressPropertyInstanceUpdate = new Suppression();
        /// <summary>
        /// Async lock shared by SetActiveSheet's reloads and UpdateDocumentDefinitionAsync, so
        /// sheet-activation reloads never overlap a document-definition write.
        /// </summary>
        private readonly AsyncLock reviewUpdateLock = new AsyncLock();

        /// <summary>
        /// Set only on the cache path of GetElementsInBackground. On the service path,
        /// IsUpdatingElements depends on the session's own flag instead.
        /// </summary>
        private bool isUpdatingElements = false;

        private readonly IGetElementsService updateElementsService;
        private readonly TaskPaneVisibilityHelper taskPaneVisibilityHelper;
        private readonly DataSession dataSession;
        private readonly DataInstanceResult instanceResult;
        private readonly IDocumentDefinitionOperation documentDefinitionOperation;
        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;
        private readonly ISetValuesInfoProvider setValuesInfoProvider;
        private readonly ISpreadsheetApplicationClient applicationClient;

        #region Public Members
        /// <summary>
        /// Every event starts with an empty handler, so Invoke and direct calls need no null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a, c) => { };

        public event EventHandler<DataInstanceEventArgs> DataInstanceChanged = (a, c) => { };

        public event EventHandler<ReportElementsEventArgs> ReportElementsLoaded = (a, c) => { };

        public event EventHandler InitialLoadCompleted = (a, c) => { };

        public event EventHandler<GetElementsErrorEventArgs> Error = (a, c) => { };

        public event EventHandler UpdatingElementsChanged = (a, c) => { };

        public virtual ReportElementsViewModel ReportElementsViewModel { get; }
        public ReportFiltersViewModel ReportFiltersViewModel { get; }
        public SelectionDefinitionViewModel SelectionDefinitionViewModel { get; }

        public InstanceTreeViewModel<DataInstance> InstanceDropDownViewModel { get; }
        public InstancePropertiesViewModel InstancePropertiesViewModel { get; private set; }

        public ICommand SwitchToPlanningCommand { get; } = new SwitchToPlanningCommand();

        /// <summary>
        /// Plain auto-property; changing it raises no notification.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        public bool TabsEnabled
        {
            get { return tabsEnalbed; }
            set
            {
                tabsEnalbed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed from two sources, so OnUpdatingElementsChanged must be called whenever either
        /// one changes, or bound views will show a stale value.
        /// </summary>
        public bool IsUpdatingElements => isUpdatingElements || dataSession.IsGettingElements;

        /// <summary>
        /// Showing the filters tab also selects it. Hiding it while it is selected falls back to
        /// the Elements tab, and any other selected tab stays as it is.
        /// </summary>
        public bool FiltersVisible
        {
            get { return filtersVisible; }
            set
            {
                filtersVisible = value;
                if (filtersVisible)
                {
                    SelectedTab = TaskPaneTab.Filters;
                }
                else
                {
                    if (SelectedTab == TaskPaneTab.Filters)
                    {
                        SelectedTab = TaskPaneTab.Elements;
                    }
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same pattern as FiltersVisible: showing the selection definition tab selects it, and
        /// hiding it while selected falls back to Elements.
        /// </summary>
        public bool SelectionDefinitionVisible
        {
            get { return selectionDefinitionVisible; }
            set
            {
                selectionDefinitionVisible = value;
                if (selectionDefinitionVisible)
                {
                    SelectedTab = TaskPaneTab.SelectionDefinition;
                }
                else
                {
                    if (SelectedTab == TaskPaneTab.SelectionDefinition)
                    {
                        SelectedTab = TaskPaneTab.Elements;
                    }
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The only caller of the private setter is LockDataInstance, which passes false, so once
        /// switching is disabled it stays disabled for the life of the object.
        /// </summary>
        public bool IsInstanceSwitchingEnabled
        {
            get { return isInstanceSwitchingEnabled; }
            private set
            {
                if (this.isInstanceSwitchingEnabled == value)
                {
                    return;
                }

                this.isInstanceSwitchingEnabled = value;
                // Mirrors the flag onto the drop-down so the user cannot pick another instance
                // while switching is locked.
                this.InstanceDropDownViewModel.IsEnabled = value;
                OnPropertyChanged();
            }
        }

        public string StatusText
        {
            get { return statusText; }
            private set
            {
                // Uses an ordinal comparison. A null current value never matches, so the first
                // assignment always raises a notification, even when the new value is also null.
                if (statusText?.Equals(value, StringComparison.Ordinal) == true)
                {
                    return;
                }

                statusText = value;

                OnPropertyChanged();
            }
        }

        public string DocumentLastUpdatedMessage
        {
            get { return documentLastUpdatedMessage; }
            private set
            {
                if (documentLastUpdatedMessage?.Equals(value, StringComparison.Ordinal) == true)
                {
                    return;
                }

                documentLastUpdatedMessage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The tab index must line up with the TaskPaneTab values. Setting either property raises
        /// change notifications for both and makes the tab's pane (Filters or Reporting) the active task pane.
        /// </summary>
        public TaskPaneTab SelectedTab
        {
            // Casts the raw index, so tab indexes in the view must match the numeric values of
            // TaskPaneTab.
            get { return (TaskPaneTab)SelectedTabIndex; }
            set
            {
                SelectedTabIndex = (int)value;
            }
        }

        public int SelectedTabIndex
        {
            get
            {
                return selectedTabIndex;
            }
            set
            {
                selectedTabIndex = value;
                // Writes to the shared session state: the Filters tab maps to the Filters pane,
                // and every other tab maps to Reporting.
                ElvaVio.OfficeConnect.Windows.SharedSessionData.Instance.ActiveTaskPane = SelectedTab == TaskPaneTab.Filters ? TaskPaneType.Filters : TaskPaneType.Reporting;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SelectedTab));
            }
        }

        /// <summary>
        /// False when the drop-down has no selected instance.
        /// </summary>
        public bool AreElementsSecured => InstanceDropDownViewModel.SelectedInstance?.AreElementsSecured ?? false;

        public Sheet ActiveSheet
        {
            get
            {
                return activeSheet;
            }
            private set
            {
                activeSheet = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reset to false on every instance selection or property edit, so that the next completed
        /// load raises InitialLoadCompleted and reloads filters again.
        /// </summary>
        public bool HasInitialLoadCompleted { get; private set; }

        public bool CanEditFilters
        {
            get
            {
                return this.canEditFilters;
            }
            set
            {
                this.canEditFilters = value;
                this.OnPropertyChanged();
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Some dependencies are only null-checked and then passed to child view models. The
        /// children are created before AddEventHandlers, which subscribes to them, and the
        /// background element load starts last.
        /// </summary>
        public TaskPaneViewModel(
            DataSession dataSession,
            ITreeActionsManager treeActionsManager,
            ITreeManager<ITreeItem> treeProvider,
            IReportCriteriaService sheetCriteriaService,
            ILocationDefinitionFacade locationDefinitionFacade,
            IGetElementsService updateElementsService,
            IElementSelectionClient elementSelectionClient,
            IExploreViewModel exploreViewModel,
            ProductFeatures supportedFeatures,
            ApplicationSession applicationSession,
            IDocumentDefinitionOperation documentDefinitionOperation,
            ISpreadsheetApplicationClient applicationClient,
            IWorkbookClient workbookClient,
            DocumentManager documentManager,
            ISetValuesInfoProvider setValuesInfoProvider)
        {
            Throw.IfNull(treeActionsManager, nameof(treeActionsManager));
            Throw.IfNull(treeProvider, nameof(treeProvider));
            Throw.IfNull(sheetCriteriaService, nameof(sheetCriteriaService));
            Throw.IfNull(locationDefinitionFacade, nameof(locationDefinitionFacade));
            Throw.IfNull(elementSelectionClient, nameof(elementSelectionClient));
            Throw.IfNull(exploreViewModel, nameof(exploreViewModel));

            this.setValuesInfoProvider = Throw.IfNull(setValuesInfoProvider, nameof(setValuesInfoProvider));
            this.dataSession = Throw.IfNull(dataSession, nameof(dataSession));
            this.updateElementsService = Throw.IfNull(updateElementsService, nameof(updateElementsService));
            this.applicationClient = Throw.IfNull(applicationClient, nameof(applicationClient));
            this.workbookClient = Throw.IfNull(workbookClient, nameof(workbookClient));
            this.documentManager = Throw.IfNull(documentManager, nameof(documentManager));
            this.documentDefinitionOperation = Throw.IfNull(documentDefinitionOperation, nameof(documentDefinitionOperation));

            // Instances are fetched once. Both the drop-down and the properties view model are
            // built from that result, with the session's current instance preselected.
            instanceResult = dataSession.GetInstances();
            InstanceDropDownViewModel = new InstanceTreeViewModel<DataInstance>(
                instanceResult.DataInstances, dataSession.DataInstance, this.dataSession.GetDataSourceName());
            InstancePropertiesViewModel = new InstancePropertiesViewModel(instanceResult, dataSession.DataInstance);

            ReportElementsViewModel = new ReportElementsViewModel(
                treeActionsManager, treeProvider, exploreViewModel, supportedFeatures, applicationSession);

            SelectionDefinitionViewModel = new SelectionDefinitionViewModel(locationDefinitionFacade);

            // The helper is fixed to these sheet and pane types; GetVisibilityAction and
            // CanChangeVisibility simply delegate to it.
            taskPaneVisibilityHelper = new TaskPaneVisibilityHelper(SheetType.ReportingReport, TaskPaneType.ReportDesign, SheetType.Reviewer);
            // The filters tree gets its own SheetTreeManager; the injected treeProvider goes to
            // the elements view model instead.
            ITreeManager<ITreeItem> sheetFilterTreeProvider = new SheetTreeManager(dataSession, this.documentManager, this.workbookClient);
            ReportFiltersViewModel = new ReportFiltersViewModel(
                sheetCriteriaService, elementSelectionClient, sheetFilterTreeProvider);

            AddEventHandlers();

            // Clear the status during initialization.
            ClearStatus();

            // This callback acts only on failure: it re-enables the tabs and clears the updating
            // flag so the pane is not left disabled. Success is handled inside the task or by
            // Session_ElementResultCompleted.
            GetElementsInBackground(t =>
            {
                if (t.Exception == null)
                {
                    return;
                }

                TabsEnabled = true;
                isUpdatingElements = false;
                OnUpdatingElementsChanged();
            });
        }

        /// <summary>
        /// Runs on the thread pool. On a cache hit it builds the tree inside the task, reports the
        /// load, and resets the flags in finally. On a miss it awaits the service and raises
        /// ReportElementsLoaded, but does not update the tree itself.
        /// </summary>
        private void GetElementsInBackground(Action<System.Threading.Tasks.Task> callBack = null)
        {
            var task = System.Threading.Tasks.Task.Run(async () =>
            {
                var elements = dataSession.GetElements(GetElementsOption.ElementsFromCache);

                if (elements != null)
                {
                    // element is already cached skip the waiting
                    isUpdatingElements = true;
                    OnUpdatingElementsChanged();
                    try
                    {
                        // Runs on a pool thread, so UpdateElements and the notifications raised
                        // here do not run on the UI thread.
                        ReportElementsViewModel.UpdateElements(restoreTreeState,
                            new ElementTreeBuildInfo(elements, dataSession.CalendarManager));
                        OnElementsLoaded();
                    }
                    finally
                    {
                        TabsEnabled = true;
                        isUpdatingElements = false;
                        OnUpdatingElementsChanged();
                    }

                    return;
                }

                // A fresh GUID pairs the start and completion timing events for this single fetch.
                var operationKey = Guid.NewGuid().ToString();
                // isUpdatingElements is not set on this path, so the notification reflects
                // dataSession.IsGettingElements.
                OnUpdatingElementsChanged();
                TimingEventSource.Log.EventStarted(EventType.GetElementsAsync, operationKey);

                // ConfigureAwait(false) lets the rest of this code, including ReportElementsLoaded
                // subscribers, run on a pool thread.
                var result = await updateElementsService
                .GetElements(workbookClient.Identity, dataSession)
                .ConfigureAwait(continueOnCapturedContext: false);

                ReportElementsLoaded(this, new ReportElementsEventArgs(result));
                TimingEventSource.Log.EventCompleted(EventType.GetElementsAsync, operationKey);
            });

            // The caller's callback is registered before the logging continuation. Both run
            // whether the task succeeds or fails, on the caller's current scheduler.
            if (callBack != null)
            {
                task.ContinueWith(callBack, System.Threading.Tasks.TaskScheduler.Current);
            }

            task.ContinueWith(t =>
            {
                if (t.Exception == null)
                {
                    return;
                }

                // Failures are logged here and not rethrown; callers react to them only through
                // their callback.
                Logger.LogException(t.Exception, "Exception getting elements in the background.");
            }, System.Threading.Tasks.TaskScheduler.Current);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Throws when switching is locked and the instance actually changes. Calls with the same
        /// old and new instance are still allowed, which is how property edits trigger a reload.
        /// </summary>
        private void SetDataInstance(
            InstanceChangedEventArgs<DataInstance> instanceChangedEventArgs)
        {
            Throw.IfNull(instanceChangedEventArgs, nameof(instanceChangedEventArgs));

            if (!IsInstanceSwitchingEnabled &&
                !instanceChangedEventArgs.OldInstance.Equals(instanceChangedEventArgs.NewInstance))
            {
                throw new InvalidOperationException("The data instance should not be changed once the instance is locked.");
            }

            // Kept so that CancelDataInstanceChange can put the session back on failure.
            var previousInstance = this.dataSession.DataInstance;

            // On this operation the user can't switch the instances
            TabsEnabled = false;

            // The session is switched before the checks below, so the session check and the cache
            // lookup both see the new instance.
            this.dataSession.DataInstance = instanceChangedEventArgs.NewInstance;

            // Check if the session is initialized and there is no elements being downloaded
            bool sessionInitialized = this.dataSession.CheckSessionAsync().GetAwaiter().GetResult();
            if (this.dataSession.GetElements(GetElementsOption.ElementsFromCache) == null && !sessionInitialized)
            {
                CancelDataInstanceChange(instanceChangedEventArgs, previousInstance, false);
                return;
            }

            // Example: OldInstance with Id 5 and NewInstance with Id 7 gives true. A property-only
            // edit keeps the same Id and gives false, and a null OldInstance also gives false.
            var instanceIdChanged = instanceChangedEventArgs.OldInstance != null &&
                                    instanceChangedEventArgs.OldInstance.Id !=
                                    instanceChangedEventArgs.NewInstance?.Id;

            try
            {
                if (instanceIdChanged)
                {
                    // The arguments will send messages to the tree and re-sort it. However, the tree will not
                    // re-sort until the instance is retrieved. By suppressing the arguments, we can avoid this
                    suppressPropertyInstanceUpdate.Suppress();
                    InstancePropertiesViewModel.UpdateInstance(instanceChangedEventArgs.NewInstance);
                    suppressPropertyInstanceUpdate.Resume();
                }

                restoreTreeState = false;
                // On success, listeners get DataInstanceChanged with the new instance. On failure,
                // a cancellation leaves the switch in place, and any other error rolls it back.
                // Tabs are re-enabled on the load paths, not here.
                GetElementsInBackground(t =>
                {
                    if (t.Exception == null)
                    {
                        DataInstanceChanged.Invoke(this, new DataInstanceEventArgs(instanceChangedEventArgs.NewInstance));
                    }
                    else
                    {
                        // Flatten collapses nested AggregateExceptions, and InnerException gives
                        // the first underlying error, which is then tested for cancellation.
                        var allErrors = t.Exception.Flatten().InnerException;

                        if (!(allErrors is OperationCanceledException))
                        {
                            CancelDataInstanceChange(instanceChangedEventArgs, previousInstance, instanceIdChanged);
                        }
                    }
                });
            }
            finally
            {
                // Resuming again in finally covers an exception from UpdateInstance, which would
                // skip the Resume inside the try.
                suppressPropertyInstanceUpdate.Resume();
            }
        }

        /// <summary>
        /// Flags the event args as cancelled, reverts the properties view only if it was updated,
        /// restores the session's previous instance and re-enables the tabs.
        /// </summary>
        private void CancelDataInstanceChange(
            InstanceChangedEventArgs<DataInstance> instanceChangedEventArgs,
            DataInstance previousInstance,
            bool instanceIdChanged)
        {
            instanceChangedEventArgs.IsCanceled = true;
            if (instanceIdChanged)
            {
                InstancePropertiesViewModel.UpdateInstance(instanceChangedEventArgs.OldInstance);
            }

            this.dataSession.DataInstance = previousInstance;
            TabsEnabled = true;
        }

        /// <summary>
        /// A one-way switch; nothing in this class turns instance switching back on.
        /// </summary>
        public void LockDataInstance()
        {
            IsInstanceSwitchingEnabled = false;
        }

        /// <summary>
        /// The status updates right away, before the lock. The selection definition and filter
        /// reloads wait on reviewUpdateLock, and because of ConfigureAwait(false) they may continue
        /// on a pool thread.
        /// </summary>
        public async System.Threading.Tasks.Task SetActiveSheet(Sheet sheet, bool reloadFilters)
        {
            // A null sheet stands for a non-reporting sheet; the label is used only as the timing
            // key.
            string sheetId = sheet != null ? sheet.Id.ToString() : "non reporting sheet";
            TimingEventSource.Log.EventStarted(EventType.ChangeSheetActivation, sheetId);

            ActiveSheet = sheet;
            ReloadStatus();

            using (await reviewUpdateLock.LockAsync().ConfigureAwait(false))
            {
                TimingEventSource.Log.SubEventStarted(EventType.ChangeSheetActivation, EventType.ReloadSelectionDefinition, sheetId);
                ReloadSelectionDefinition();
                TimingEventSource.Log.SubEventCompleted(EventType.ChangeSheetActivation, EventType.ReloadSelectionDefinition, sheetId);

                if (reloadFilters)
                {
                    TimingEventSource.Log.SubEventStarted(EventType.ChangeSheetActivation, EventType.ReloadFilters, sheetId);
                    ReloadFilters();
                    TimingEventSource.Log.SubEventCompleted(EventType.ChangeSheetActivation, EventType.ReloadFilters, sheetId);
                }

                // Asks WPF to re-evaluate command CanExecute states, since which sheet is active
                // affects them.
                CommandManager.InvalidateRequerySuggested();
                TimingEventSource.Log.EventCompleted(EventType.ChangeSheetActivation, sheetId);
            }
        }

        public void ReloadStatus()
        {
            // Only sheets that carry a ReportSheetDefinition show a status; any other sheet, or no
            // sheet, clears it.
            ReportSheetDefinition definition = activeSheet?.GetDefinition<ReportSheetDefinition>();
            if (definition != null)
            {
                SetStatus(definition.HasChanges, definition.LastRefreshTime);
            }
            else
            {
                ClearStatus();
            }
        }

        public void ReloadSelectionDefinition()
        {
            TimingEventSource.Log.SubEventStarted(EventType.ReloadSelectionDefinition, EventType.FetchLocationDefinition, string.Empty);
            this.SelectionDefinitionViewModel.Reload();
            TimingEventSource.Log.SubEventCompleted(EventType.ReloadSelectionDefinition, EventType.FetchLocationDefinition, string.Empty);
        }

        public void ReloadFilters()
        {
            // Filter properties are refreshed only when the workbook has a report document
            // definition, but Reload below runs in every case.
            var reportDocumentDefinition = documentManager.GetReportDocumentDefinition(this.workbookClient);

            if (reportDocumentDefinition != null)
            {
                this.ReportFiltersViewModel.UpdateFilterProperties(reportDocumentDefinition);
            }

            // Editable when there is no active sheet. Otherwise editing is blocked while
            // set-values is enabled for this workbook and sheet, the same rule SetValuesToggled
            // applies.
            this.CanEditFilters = this.ActiveSheet == null || !this.setValuesInfoProvider.IsSetValuesEnabled(
                this.workbookClient.Identity,
                this.ActiveSheet.Id);

            this.ReportFiltersViewModel.Reload();
        }

        /// <summary>
        /// Handlers are detached first, so session events cannot reach the child view models while
        /// they are being cleaned up.
        /// </summary>
        public void CleanUp()
        {
            DisconnectEventHandlers();
            ReportElementsViewModel.CleanUp();
            InstancePropertiesViewModel.CleanUp();
        }

        public VisibilityAction GetVisibilityAction(
            SheetType sheetType, TaskPaneType taskPaneType, bool currentTaskPaneVisible)
        {
            return taskPaneVisibilityHelper.GetVisibilityAction(sheetType, taskPaneType, currentTaskPaneVisible);
        }

        public bool CanChangeVisibility(
            SheetType sheetType, TaskPaneType taskPaneType)
        {
            return taskPaneVisibilityHelper.CanChangeVisibility(sheetType, taskPaneType);
        }

        #endregion

        #region Instance Properties

        public void SetUpdatingDataState(bool isDataUpdateInProgress)
        {
            // Property selection is disabled while a data update is in progress and enabled again
            // when it ends.
            InstancePropertiesViewModel.EnablePropertySelection(!isDataUpdateInProgress);
        }

        #endregion

        private void ClearStatus()
        {
            StatusText = string.Empty;
            DocumentLastUpdatedMessage = string.Empty;
        }

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // A null or empty name is dropped rather than raised, even though an empty name would
            // otherwise mean every property changed.
            if (PropertyChanged == null || string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// HasInitialLoadCompleted is reset and AreElementsSecured is re-raised because it derives
        /// from the selection. When switching is locked, the selection change is not applied to the
        /// session.
        /// </summary>
        private void InstanceDropDownViewModel_SelectedInstanceChanged(object sender, InstanceChangedEventArgs<DataInstance> e)
        {
            // Initial load will be done automatically if a new datainstance was selected
            HasInitialLoadCompleted = false;
            OnPropertyChanged(nameof(AreElementsSecured));

            if (IsInstanceSwitchingEnabled)
            {
                SetDataInstance(e);
            }
        }

        private void SetStatus(bool hasChanges, DateTime refreshTime)
        {
            StatusText = UpdateSheetStatusHelper.GetCurrentStatus(hasChanges);
            DocumentLastUpdatedMessage = UpdateSheetStatusHelper.GetRefreshedStatus(refreshTime);
        }

        private void DisconnectEventHandlers()
        {
            // Must mirror AddEventHandlers exactly; any subscription left out here stays attached
            // after CleanUp.
            InstanceDropDownViewModel.SelectedInstanceChanged -= InstanceDropDownViewModel_SelectedInstanceChanged;
            InstancePropertiesViewModel.PropertyChanged -= InstancePropertyViewModelPropertyChanged;
            dataSession.DataInstanceChanging -= SessionDataInstanceChanged;
            dataSession.GetElementsStarted -= Session_GetElementsStarted;
            this.dataSession.ElementResultCompleted -= this.Session_ElementResultCompleted;
            this.updateElementsService.Canceled -= this.UpdateElementsCanceled;
            this.updateElementsService.OnError -= this.UpdateElementsError;
            this.setValuesInfoProvider.SetValuesToggled -= this.SetValuesToggled;
        }

        /// <summary>
        /// Subscribes to the child view models, the session, the elements service and the
        /// set-values provider. DisconnectEventHandlers undoes each one.
        /// </summary>
        private void AddEventHandlers()
        {
            InstanceDropDownViewModel.SelectedInstanceChanged += InstanceDropDownViewModel_SelectedInstanceChanged;
            InstancePropertiesViewModel.PropertyChanged += InstancePropertyViewModelPropertyChanged;
            dataSession.DataInstanceChanging += SessionDataInstanceChanged;
            dataSession.GetElementsStarted += Session_GetElementsStarted;
            this.dataSession.ElementResultCompleted += this.Session_ElementResultCompleted;
            this.updateElementsService.Canceled += this.UpdateElementsCanceled;
            this.updateElementsService.OnError += this.UpdateElementsError;
            this.setValuesInfoProvider.SetValuesToggled += this.SetValuesToggled;
        }

        /// <summary>
        /// Copies the session instance's property values into the definition and saves it
        /// synchronously by blocking on the async write. Unless suppressed, it then reloads through
        /// SetDataInstance with old and new both set to the current instance, so instanceIdChanged
        /// is false and a rollback leaves the properties view alone.
        /// </summary>
        private void InstancePropertyViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var reportDocumentDefinition = documentManager.GetReportDocumentDefinition(this.workbookClient);
            if (reportDocumentDefinition != null)
            {
                // Update the current instance info
                reportDocumentDefinition.InstanceInfo?.SyncPropertyValues(dataSession.DataInstance);

                // Update the definition document
                UpdateDocumentDefinitionAsync(reportDocumentDefinition).GetAwaiter().GetResult();
            }

            HasInitialLoadCompleted = false;

            if (suppressPropertyInstanceUpdate.IsSuppressed)
            {
                return;
            }

            SetDataInstance(new InstanceChangedEventArgs<DataInstance>(
                                      dataSession.DataInstance,
                                      dataSession.DataInstance));
        }

        /// <summary>
        /// Takes the same lock as SetActiveSheet, so the definition write waits for any
        /// sheet-activation reload in progress.
        /// </summary>
        private async System.Threading.Tasks.Task UpdateDocumentDefinitionAsync(ReportDocumentDefinition reportDocumentDefinition)
        {
            using (await reviewUpdateLock.LockAsync().ConfigureAwait(false))
            {
                await this.documentDefinitionOperation.UpdateDefinitionAsync(reportDocumentDefinition).ConfigureAwait(false);
            }
        }

        private void SessionDataInstanceChanged(object sender, InstanceChangedEventArgs<DataInstance> e)
        {
            // Mirrors an instance change made on the session side into the drop-down, matching by
            // Id.
            InstanceDropDownViewModel.SetSelectedItem(e.NewInstance.Id);
        }

        private void UpdateElementsError(object sender, GetElementsErrorEventArgs e)
        {
            // Errors for another instance, or for the same instance with different property
            // values, are ignored.
            if (!this.IsSameInstance(e.DataInstance))
            {
                return;
            }

            this.OnUpdatingElementsChanged();
            this.Error.Invoke(this, e);
        }

        private void UpdateElementsCanceled(object sender, GetElementsCanceledEventArgs e)
        {
            // Cancellations for other instances are ignored; for the current one, only the
            // updating state is refreshed.
            if (!this.IsSameInstance(e.DataInstance))
            {
                return;
            }

            this.OnUpdatingElementsChanged();
        }

        private void Session_ElementResultCompleted(object sender, ElementResultCompletedEventArgs e)
        {
            // Results that no longer match the session's instance or its properties are dropped,
            // so a late result cannot overwrite a newer tree.
            if (!this.IsSameInstance(e.Instance))
            {
                return;
            }

            // A null result clears the tree instead of rebuilding it.
            if (e.Result != null)
            {
                ReportElementsViewModel.UpdateElements(restoreTreeState,
                    new ElementTreeBuildInfo(e.Result, dataSession.CalendarManager));
            }
            else
            {
                ReportElementsViewModel.CleanUp();
            }

            // After this, later results restore tree state, the tabs become usable, and the first
            // load triggers the initial reload.
            restoreTreeState = true;
            TabsEnabled = true;
            OnUpdatingElementsChanged();
            OnElementsLoaded();
        }

        /// <summary>
        /// Under syncLock, only the first call after a reset raises InitialLoadCompleted and queues
        /// the selection-definition and filter reloads through applicationClient.TryExecute.
        /// </summary>
        private void OnElementsLoaded()
        {
            lock (syncLock)
            {
                if (!HasInitialLoadCompleted)
                {
                    HasInitialLoadCompleted = true;
                    InitialLoadCompleted.Invoke(this, EventArgs.Empty);
                    this.applicationClient.TryExecute(() =>
                    {
                        ReloadSelectionDefinition();
                        ReloadFilters();
                    });
                }
            }
        }

        /// <summary>
        /// The session has started a fetch, so IsUpdatingElements may now be true through the
        /// session flag.
        /// </summary>
        private void Session_GetElementsStarted(object sender, EventArgs e)
        {
            OnUpdatingElementsChanged();
        }

        private void OnUpdatingElementsChanged()
        {
            OnPropertyChanged(nameof(IsUpdatingElements));
            // Raises both the bound property change and the plain event, for listeners that do not
            // use bindings.
            UpdatingElementsChanged(this, EventArgs.Empty);
        }

        private bool IsSameInstance(DataInstance instance)
        {
            // Requires both equality and equal property values, so after a property edit, results
            // from the earlier fetch of the same instance count as a different instance.
            return instance.Equals(this.dataSession.DataInstance) &&
                   instance.ArePropertiesEqual(this.dataSession.DataInstance);
        }

        private void SetValuesToggled(object sender, SetValuesEventArgs e)
        {
            // Toggles for another workbook, or for a sheet other than the active worksheet, are
            // ignored.
            if (e.WorkbookIdentity != this.workbookClient.Identity)
            {
                return;
            }

            var worksheetClient = this.workbookClient.GetActiveWorksheetClient();
            if (e.SheetId != worksheetClient?.GetSheetId())
            {
                return;
            }

            this.ReloadSelectionDefinition();
            // Filters are editable only while set-values is off, matching the rule in
            // ReloadFilters.
            this.CanEditFilters = !e.IsEnabled;
        }
    }
}
