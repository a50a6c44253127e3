/*
 * Keeps one task pane view model per open workbook in an Excel VSTO add-in and passes workbook and
 * sheet status changes on to those view models and to the ribbon. CreateUserControl builds a
 * TaskPaneViewModel from the workbook's data session and the injected services. It subscribes to
 * the view model's events and stores it in the base class's ViewModels map, keyed by workbook
 * identity. RemoveViewModel, reached when the pane control is disposed, removes those
 * subscriptions and cleans up the view model. SetApplicationViewModel has to run before the first
 * pane is created, because building a view model reads providers from the application view model.
 * The status methods find the view model for a workbook identity and forward reload or lock
 * requests to it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto.Properties;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto.TaskPane;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.OfficeConnect.Windows;
using Microsoft.Office.Tools;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    public class ElementsTaskPaneContainerClient : DockableCustomTaskPaneContainerClient<TaskPaneViewModel>, IWorkbookStatusClient
    {
        /// <summary>
        /// Injected collaborators, each passed through Throw.IfNull in the constructor; they are
        /// shared by every workbook's pane.
        /// </summary>
        private readonly ApplicationSession applicationSession;
        private readonly IDataAccessClient dataAccessClient;
        /// <summary>
        /// Passed both to the per-pane ReportContentHelper and to LocationDefinitionFacade.
        /// </summary>
        private readonly ICriteriaAccessFactory criteriaAccessFactory;
        private readonly ISpreadsheetRibbonClient ribbonClient;
        private readonly IGetElementsService updateElementsServiceManager;
        private readonly IFindReplaceClient findReplaceClient;

        /// <summary>
        /// Stays null until SetApplicationViewModel is called; GetTaskPaneViewModel dereferences it
        /// without a check, so creating a pane earlier fails inside that method.
        /// </summary>
        private IApplicationViewModel applicationViewModel;

        /// <summary>
        /// Overwritten by CreateUserControl on every pane creation, so it holds the title built for
        /// the most recently created workbook pane.
        /// </summary>
        protected override string Title { get; set; }

        /// <summary>
        /// Dock position and the two size properties below read and write the shared application
        /// settings, so every workbook's pane uses and updates the same values.
        /// </summary>
        protected override int TaskPaneDockPosition
        {
            get => ApplicationClient.ApplicationSettings.TaskPaneDockPosition;
            set => ApplicationClient.ApplicationSettings.TaskPaneDockPosition = value;
        }

        protected override int TaskPaneHeight
        {
            get => ApplicationClient.ApplicationSettings.TaskPaneHeight;
            set => ApplicationClient.ApplicationSettings.TaskPaneHeight = value;
        }

        protected override int TaskPaneWidth
        {
            get => ApplicationClient.ApplicationSettings.TaskPaneWidth;
            set => ApplicationClient.ApplicationSettings.TaskPaneWidth = value;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "User control is disposed via TaskPaneControl.")]
        public ElementsTaskPaneContainerClient(CustomTaskPaneCollection customTaskPanes, ApplicationSession applicationSession, IDataAccessClient dataAccessClient, ISpreadsheetApplicationClient applicationClient, ISpreadsheetRibbonClient ribbonClient, IGetElementsService updateElementsServiceManager, IFindReplaceClient findReplaceClient, ICriteriaAccessFactory criteriaAccessFactory)
            : base(applicationClient, customTaskPanes)
        {
            this.applicationSession = Throw.IfNull(applicationSession, nameof(applicationSession));
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
            this.ribbonClient = Throw.IfNull(ribbonClient, nameof(ribbonClient));
            this.updateElementsServiceManager = Throw.IfNull(updateElementsServiceManager, nameof(updateElementsServiceManager));
            this.findReplaceClient = Throw.IfNull(findReplaceClient, nameof(findReplaceClient));
            this.criteriaAccessFactory = Throw.IfNull(criteriaAccessFactory, nameof(criteriaAccessFactory));
        }

        /// <summary>
        /// Rejects null with ArgumentNullException; a later call replaces the view model used for
        /// panes created after it.
        /// </summary>
        public void SetApplicationViewModel(IApplicationViewModel applicationViewModel)
        {
            this.applicationViewModel = applicationViewModel ?? throw new ArgumentNullException(nameof(applicationViewModel));
        }

        /// <summary>
        /// Accepts only containers that implement IWorkbookClient; any other non-null container
        /// gets an ArgumentException naming the required type.
        /// </summary>
        protected override UserControl CreateUserControl(IDocumentContainerClient containerClient)
        {
            if (containerClient == null)
            {
                throw new ArgumentNullException(nameof(containerClient));
            }

            if (!(containerClient is IWorkbookClient workbookClient))
            {
                throw new ArgumentException("Value must be of type " + typeof(IWorkbookClient), nameof(containerClient));
            }

            // The data session is looked up by the container's identity; its adapter title fills
            // the second placeholder of the title format, and the Excel title fills the first.
            DataSession dataSession = applicationSession.GetDataSession(containerClient.Identity);
            Title = string.Format(CultureInfo.InvariantCulture, Resources.TaskPaneTitleFormat, Resources.ExcelTaskPaneTitle, dataSession.GetAdapterTitle());
            // A new helper is built for each pane and is used only by that pane's
            // LocationDefinitionFacade.
            ReportContentHelper reportContentHelper = new ReportContentHelper(applicationSession, ApplicationClient, dataAccessClient, criteriaAccessFactory);

            TaskPaneViewModel taskPaneViewModel = GetTaskPaneViewModel(workbookClient, dataSession, reportContentHelper);

            // Both handlers are removed again in RemoveViewModel; if they were not, the view
            // model's events would keep reaching this client after its pane is gone.
            taskPaneViewModel.ReportElementsViewModel.TreeSelectionChangedEvent += ReportElementsViewModel_TreeSelectionChangedEvent;
            taskPaneViewModel.PropertyChanged += TaskPaneViewModel_PropertyChanged;

            // The view model is put into ViewModels inside the configuration callback for the host
            // control, keyed by the same identity that RemoveViewModel and the status methods look
            // up later.
            return GeneralUtility.SafeDisposableExecute(
                taskPaneControl =>
                {
                    taskPaneControl.Dock = DockStyle.Fill;
                    ViewModels[containerClient.Identity] = taskPaneViewModel;
                },
                () => new TaskPaneHostControl(taskPaneViewModel));
        }

        /// <summary>
        /// Whether the ribbon's Apply button is enabled depends on the tree selection, so the
        /// ribbon is asked to query it again.
        /// </summary>
        private void ReportElementsViewModel_TreeSelectionChangedEvent(object sender, EventArgs e)
        {
            ribbonClient.InvalidateApplyButton();
        }

        /// <summary>
        /// Several of these collaborators share the same data session, workbook client, document
        /// manager and set-values provider. The arguments are positional, so their order must match
        /// the TaskPaneViewModel constructor.
        /// </summary>
        private TaskPaneViewModel GetTaskPaneViewModel(IWorkbookClient workbookClient, DataSession dataSession, ReportContentHelper reportContentHelper)
        {
            return new TaskPaneViewModel(
                dataSession,
                new ElementTreeActionsManager(
                    dataAccessClient,
                    ApplicationClient,
                    applicationSession.DocumentManager,
                    ApplicationClient.LocationProvider,
                    findReplaceClient,
                    applicationViewModel.SetValuesInfoProvider),
                new ElementsTreeManager(dataSession),
                new SheetCriteriaService(
                    dataAccessClient,
                    applicationSession.DocumentManager,
                    workbookClient,
                    ApplicationClient.ApplicationSettings),
                new LocationDefinitionFacade(
                    ApplicationClient,
                    workbookClient,
                    dataAccessClient,
                    dataSession,
                    applicationSession.DocumentManager,
                    ApplicationClient.LocationProvider,
                    findReplaceClient,
                    reportContentHelper,
                    applicationViewModel.SetValuesInfoProvider,
                    criteriaAccessFactory),
                updateElementsServiceManager,
                new ElementSelectionClient(
                    dataSession,
                    Strings.WorksheetFilters,
                    new WorkbookClientWindowInfoProvider(workbookClient)),
                applicationViewModel.ExploreViewModel,
                applicationViewModel.SupportedFeatures,
                applicationSession,
                new DocumentDefinitionOperation(workbookClient, applicationSession.DocumentManager),
                ApplicationClient,
                workbookClient,
                applicationSession.DocumentManager,
                applicationViewModel.SetValuesInfoProvider);
        }

        /// <summary>
        /// Only a change to the selected tab or its index affects the Apply button; the property
        /// names are compared ordinally against nameof, so they stay in step if the properties are
        /// renamed.
        /// </summary>
        private void TaskPaneViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, nameof(TaskPaneViewModel.SelectedTab), StringComparison.Ordinal)
                || string.Equals(e.PropertyName, nameof(TaskPaneViewModel.SelectedTabIndex), StringComparison.Ordinal))
            {
                ribbonClient.InvalidateApplyButton();
            }
        }

        /// <summary>
        /// An identity with no registered view model skips the cleanup and goes straight to the
        /// base removal.
        /// </summary>
        protected override void RemoveViewModel(Identity workbookIdentity)
        {
            if (ViewModels.TryGetValue(workbookIdentity, out var viewModel))
            {
                viewModel.ReportElementsViewModel.TreeSelectionChangedEvent -= ReportElementsViewModel_TreeSelectionChangedEvent;
                viewModel.PropertyChanged -= TaskPaneViewModel_PropertyChanged;
                viewModel.CleanUp();
            }

            base.RemoveViewModel(workbookIdentity);
        }

        /// <summary>
        /// The three ribbon buttons depend on pane visibility, so they are invalidated before the
        /// visibility flag is copied to the view model. GetViewModel can return null when no view
        /// model is registered for the workbook, and then only the ribbon is refreshed.
        /// </summary>
        protected override void OnTaskPaneVisibleChanged(Identity workbookIdentity, CustomTaskPane customTaskPane)
        {
            if (workbookIdentity == null)
            {
                throw new ArgumentNullException(nameof(workbookIdentity));
            }

            if (customTaskPane == null)
            {
                throw new ArgumentNullException(nameof(customTaskPane));
            }

            ApplicationClient.RibbonClient.InvalidateUpdateElementsButton();
            ApplicationClient.RibbonClient.InvalidateShowTaskPaneButton();
            ApplicationClient.RibbonClient.InvalidateApplyButton();

            var viewModel = GetViewModel(workbookIdentity);
            if (viewModel != null)
            {
                viewModel.IsVisible = customTaskPane.Visible;
            }
        }

        /// <summary>
        /// Unsubscribes and cleans up the view model before the base class handles the disposal.
        /// </summary>
        protected override void OnTaskPaneControlDisposed(Identity workbookIdentity)
        {
            RemoveViewModel(workbookIdentity);

            base.OnTaskPaneControlDisposed(workbookIdentity);
        }

        /// <summary>
        /// The overload without a sheet does nothing and returns a completed task.
        /// </summary>
        public Task UpdateActiveSheetStatus()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The status is reloaded only when the sheet's Id equals the active worksheet's id in the
        /// active workbook and a pane exists for that workbook. A change to an inactive sheet, or a
        /// call with no workbook open, is ignored.
        /// </summary>
        public Task UpdateActiveSheetStatus(Sheet sheet)
        {
            Throw.IfNull(sheet, nameof(sheet));

            if (ApplicationClient.HasActiveWorkbook)
            {
                IWorkbookClient workbook = ApplicationClient.GetActiveWorkbookClient();

                if (sheet.Id == workbook.GetActiveWorksheetClient().GetSheetId())
                {
                    Identity workbookClientIdentity = workbook.Identity;

                    if (Exists(workbookClientIdentity))
                    {
                        TaskPaneViewModel viewModel = GetViewModel(workbookClientIdentity);
                        viewModel.ReloadStatus();
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Reloads the selection definition for the active workbook's pane; this does nothing when
        /// no workbook is active or that workbook has no pane.
        /// </summary>
        public void UpdateSheetReviewInfo()
        {
            if (ApplicationClient.HasActiveWorkbook)
            {
                IWorkbookClient workbook = ApplicationClient.GetActiveWorkbookClient();
                Identity workbookClientIdentity = workbook.Identity;

                if (Exists(workbookClientIdentity))
                {
                    TaskPaneViewModel viewModel = GetViewModel(workbookClientIdentity);
                    viewModel.ReloadSelectionDefinition();
                }
            }
        }

        /// <summary>
        /// Refresh buttons are always invalidated. The six label, suppression, properties,
        /// explorer, view-by and report-group controls are invalidated only when reporting
        /// intersections changed; for example, false refreshes just the refresh buttons.
        /// </summary>
        public Task UpdateUserOptionsAsync(bool reportingIntersectionsChanged)
        {
            ApplicationClient.RibbonClient.InvalidateAllRefreshButtons();

            if (!reportingIntersectionsChanged)
            {
                return Task.CompletedTask;
            }

            ApplicationClient.RibbonClient.InvalidateLabelApplyButton();
            ApplicationClient.RibbonClient.InvalidateLabelSuppressionButton();
            ApplicationClient.RibbonClient.InvalidateSelectionPropertiesButton();
            ApplicationClient.RibbonClient.InvalidateCellExplorerButton();
            ApplicationClient.RibbonClient.InvalidateViewByButton();
            ApplicationClient.RibbonClient.InvalidateReportGroupButtons();

            return Task.CompletedTask;
        }

        public Task UpdateAllOptionsAsync()
        {
            ApplicationClient.RibbonClient.InvalidateAllControls();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing for an identity that has no registered pane.
        /// </summary>
        public Task LockDataInstanceSelection(Identity workbookIdentity)
        {
            if (Exists(workbookIdentity))
            {
                TaskPaneViewModel viewModel = GetViewModel(workbookIdentity);
                viewModel.LockDataInstance();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses the active workbook's identity, not one taken from the sheet, so the sheet state
        /// goes to whichever workbook is active when the call is made.
        /// </summary>
        public async Task SetSheetState(Sheet sheet, bool reloadFilters)
        {
            IWorkbookClient workbook = ApplicationClient.GetActiveWorkbookClient();
            Identity workbookClientIdentity = workbook.Identity;

            if (Exists(workbookClientIdentity))
            {
                TaskPaneViewModel viewModel = GetViewModel(workbookClientIdentity);
                // Nothing runs after the await, so ConfigureAwait(false) leaves no continuation
                // work that needs the UI thread.
                await viewModel.SetActiveSheet(sheet, reloadFilters).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Like SetSheetState, this targets the active workbook's pane and does nothing if that
        /// workbook has none.
        /// </summary>
        public Task ReloadSheetFilters()
        {
            IWorkbookClient workbook = ApplicationClient.GetActiveWorkbookClient();
            Identity workbookClientIdentity = workbook.Identity;

            if (Exists(workbookClientIdentity))
            {
                TaskPaneViewModel viewModel = GetViewModel(workbookClientIdentity);
                viewModel.ReloadFilters();
            }

            return Task.CompletedTask;
        }

        public void UpdateWorkbookFiltersEnabled(bool enabled)
        {
        }
    }
}
