/*
 * Runs the add-in's planning session inside Excel. Start-up wires configuration, logging, the
 * model, the client and Excel's sheet events, and shut-down unhooks them. Excel events and ribbon
 * commands run through ExecuteWithUnhandledExceptionHandling, which logs non-critical exceptions
 * and shows them to the user instead of letting them reach Excel. Most commands check
 * ActionAllowed or IsOnlineSessionOK, change the active planning sheet's selections and call
 * doQuery. doQuery fetches the grid, writes it into the worksheet through ExecuteAction, and then
 * refreshes the task pane and the ribbon. The state these methods share is the credential,
 * activeSheet and loadedContext; UpdateTaskPane compares loadedContext with the current context to
 * decide which model lists to load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.Common.Windows;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Clients.Windows;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.OfficeConnect.Planning.Windows.Wpf;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Configuration;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.Client.Telemetry;
using ElvaVio.Planning.Common;
using ElvaVio.Planning.ExcelAddIn.TaskPane;
using Excel = Microsoft.Office.Interop.Excel;
using CubeDimension = ElvaVio.Planning.Client.ExcelPlanning.CubeDimension;
using CubeDimensionValue = ElvaVio.Planning.Client.ExcelPlanning.CubeDimensionValue;
using Instance = ElvaVio.Common.Instance;
using Version = ElvaVio.Planning.Client.Version;

namespace ElvaVio.Planning.ExcelAddIn {
    /// <summary>
    /// The planning session of the add-in: log-in and log-out, the planning model, loading a
    /// planning sheet into the active worksheet and submitting its changes, and the commands of the
    /// ribbon, the context menu and the task pane.
    /// </summary>
    public sealed partial class ThisAddIn {
        /// <summary>
        /// The custom property that marks a worksheet as a planning sheet and keys it in the
        /// worksheet controller.
        /// </summary>
        private const string AdaptiveSheetKeyProperty = "AdaptiveSheet";

        /// <summary>
        /// The event log category of the add-ins that Excel hosts.
        /// </summary>
        private const short ExcelEventLogCategory = 1;

        private string _currency;

        /// <summary>
        /// The version picked while no planning sheet is active.
        /// </summary>
        private string theSelectedVersion;

        /// <summary>
        /// The context the task pane last loaded the model lists for, so only changed lists reload.
        /// </summary>
        private SheetContext loadedContext;

        /// <summary>
        /// Raised on every sheet activation, after activeSheet has been looked up and before the
        /// task pane and ribbon are refreshed.
        /// </summary>
        public event EventHandler ActiveSheetChanged;

        /// <summary>
        /// Created at start-up and disposed at shut-down. The service calls made here (loading,
        /// submitting, telemetry, time export, filters, log-out) go through it.
        /// </summary>
        public AdaptiveAPI AdaptiveClient { get; private set; }

        /// <summary>
        /// True while the active sheet is worked on without the planning service (kept with the
        /// sheet); server calls are then refused.
        /// </summary>
        public bool OfflineMode {
            // The flag is stored as a custom property of the active worksheet, so it follows the
            // sheet rather than the session. Any stored value other than
            // AdaptivePlanningCustomPropertyValue counts as online.
            get { return InternalGetter(ActiveWorksheet, RibbonViewModel.ATTRIBUTE_KEYS.OFFLINEMODE.ToString()) == AdaptivePlanningCustomPropertyValue; }
            set {
                // Online is stored as "0". The ribbon is refreshed so that commands which refuse
                // offline work update their state.
                InternalSetter(ActiveWorksheet, RibbonViewModel.ATTRIBUTE_KEYS.OFFLINEMODE.ToString(), value ? AdaptivePlanningCustomPropertyValue : "0");
                refreshUI();
            }
        }

        /// <summary>
        /// The active workbook, or, when Excel shows a workbook in protected view, that workbook.
        /// </summary>
        public Excel.Workbook ActiveOrActiveProtectedWorkbook => this.Application.ActiveWorkbook ?? this.Application.ActiveProtectedViewWindow?.Workbook;

        #region Start-up and shut-down

        private void ThisAddIn_Startup(object sender, EventArgs e) {
            // The configuration comes first: the registry keys depend on it, and the logging on
            // both.
            ConfigurationInfo.InitializeConfiguration(new ClientSettingsProvider());
            ApplicationRegistry.Initialize(ProductIdentity.Planning, ConfigurationInfo.Instance.AppNameSuffix);
            LoggerInitializer.Initialize(ProductInfo.ProductNameShort, ExcelEventLogCategory, ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.TraceLevel));
            // Message boxes are owned by Excel's main window when Excel has one (Hwnd non-zero);
            // otherwise they have no owner.
            ApplicationMessageBox.DefaultOwner = Application.Hwnd != 0 ? new Win32Window(new IntPtr(Application.Hwnd)) : null;

            // The controllers, the client and the model are built before the Excel events below
            // are hooked, because the handlers use them as soon as an event fires.
            excelVersion = ExcelAddinUtilities.GetExcelVersion();
            WorksheetController = new WorkSheetController();
            TaskPaneManager = new TaskPaneManager(this);
            AdaptiveClient = new AdaptiveAPI();
            PlanningModel = new PlanningModel(this, AdaptiveClient, this);
            connectionInfoClient = new PlanningConnectionInfoClient(ConnectionsProviderFactory.Create(null), sharedSettingsClient);
            taskPaneVisibilityHelper = new TaskPaneVisibilityHelper(SheetType.None, TaskPaneType.Planning, SheetType.Reporting);

            Application.SheetActivate += Application_SheetActivate;
            Application.SheetChange += Application_SheetChange;
            Application.SheetSelectionChange += Application_SheetSelectionChange;
            Application.SheetBeforeRightClick += Application_SheetBeforeRightClick;
            Application.WorkbookActivate += Application_WorkbookActivate;

            // The update check runs on the start-up thread, so start-up waits for it. It returns
            // at once when no update site is set in the registry.
            CheckForUpdate();

            // Edit mode is told by Excel's cell editor window, found under the main window; an
            // Excel without a main window has no cell editor to watch.
            editWindow = new SubclassEditWindow();
            if (Application.Hwnd != 0) {
                editWindow.ListenForEditMode(new IntPtr(Application.Hwnd));
            }
        }

        /// <summary>
        /// Unhooks the same five Excel events that start-up hooked. The null-conditional disposals
        /// let shut-down run even when start-up stopped before creating those objects.
        /// </summary>
        private void ThisAddIn_Shutdown(object sender, EventArgs e) {
            Application.SheetActivate -= Application_SheetActivate;
            Application.SheetChange -= Application_SheetChange;
            Application.SheetSelectionChange -= Application_SheetSelectionChange;
            Application.SheetBeforeRightClick -= Application_SheetBeforeRightClick;
            Application.WorkbookActivate -= Application_WorkbookActivate;

            SheetKeepAliveManager.Stop();
            editWindow?.Dispose();
            AdaptiveClient?.Dispose();
        }

        #endregion

        #region Excel events

        private void Application_SheetActivate(object sheet) {
            ExecuteWithUnhandledExceptionHandling(() => {
                // Activating a sheet that is not a worksheet, such as a chart sheet, leaves
                // activatedSheet null.
                activatedSheet = sheet as Excel.Worksheet;
                activatedWB = ActiveOrActiveProtectedWorkbook;
                // activeSheet stays null unless the worksheet carries the planning key. The
                // commands below read this field, so it is set before listeners, the task pane and
                // the ribbon are updated.
                activeSheet = RetrieveExistingAdaptiveSheet(activatedSheet);
                ActiveSheetChanged?.Invoke(this, EventArgs.Empty);
                UpdateTaskPane();
                refreshUI();
            });
        }

        /// <summary>
        /// A workbook switch first drops the task panes that are no longer in use, then runs the
        /// sheet-activation path for the workbook's active sheet so the planning state follows the
        /// new workbook.
        /// </summary>
        private void Application_WorkbookActivate(Excel.Workbook workbook) {
            ExecuteWithUnhandledExceptionHandling(() => {
                TaskPaneManager.ClearUnusedTaskPanes();
                Application_SheetActivate(workbook.ActiveSheet);
            });
        }

        private void Application_SheetChange(object sheet, Excel.Range target) {
            ExecuteWithUnhandledExceptionHandling(() => {
                AdaptiveSheet adaptiveSheet = RetrieveExistingAdaptiveSheet(sheet as Excel.Worksheet);
                // Edits on worksheets that are not planning sheets, or on planning sheets with no
                // grid loaded yet, are ignored.
                if (adaptiveSheet?.grid == null) {
                    return;
                }

                // The reset sits in finally so that the picked id is cleared even when the change
                // handling throws.
                try {
                    adaptiveSheet.WorksheetChangeController.WorksheetChange(target);
                } finally {
                    // A value picked in the dimension dialog belongs to this change only.
                    dimensionDialogShown = false;
                    selectedDimensionValueId = null;
                }

                refreshUI();
            });
        }

        private void Application_SheetSelectionChange(object sheet, Excel.Range target) {
            ExecuteWithUnhandledExceptionHandling(() => {
                // The task pane, which shows the formula of the selected cell, exists only after
                // log-in.
                var viewModel = loggedIn() ? TaskPaneManager.CurrentViewModel : null;
                if (viewModel != null) {
                    // The formula is shown only for a single cell on a planning sheet. A
                    // multi-cell selection or a non-planning sheet shows an empty string.
                    viewModel.CellFormula = activeSheet != null && target != null && target.Count == 1
                        ? Convert.ToString(target.Formula, CultureInfo.CurrentCulture)
                        : string.Empty;
                }

                // The sheet-update controls depend on the selection, so they are invalidated on
                // every selection change, logged on or not.
                m_ribbon?.InvalidateSheetUpdateControls();
            });
        }

        #endregion

        #region Log-in and log-out

        /// <summary>
        /// Logged on means only that a credential is held; IsOnlineSessionOK checks whether the
        /// service session is still open.
        /// </summary>
        public bool loggedIn() {
            return Credential != null;
        }

        /// <summary>
        /// Logs on after the licence agreement is accepted, loads the instances of the user and the
        /// lists of the active sheet's context, and opens the task pane of the window.
        /// </summary>
        public void PerformLogin(bool forceLogOn) {
            ExecuteWithUnhandledExceptionHandling(() => {
                // Without an accepted licence agreement, nothing happens and the user stays logged
                // out.
                if (!new EulaCheckClient().IsEulaAccepted) {
                    return;
                }

                // A forced log-on, or having no credential, asks the user again; otherwise the
                // held credential is reused. A cancelled or failed prompt returns null and stops
                // the log-on here.
                if (GetCredential(forceLogOn || !loggedIn()) == null) {
                    return;
                }

                // Set before the instances are loaded, so it stays true even when that load then
                // fails.
                userHasLoggedInDuringExcelSession = true;
                bool instancesLoaded;
                try {
                    instancesLoaded = PlanningModel.LoadInstances();
                } catch (CredentialValidationException) {
                    // The service refused the user name and password: the user stays logged out.
                    Credential = null;
                    throw;
                }

                if (!instancesLoaded) {
                    return;
                }

                // The instance code stored on the active planning sheet wins, searched through
                // child instances too. A sheet with no code, or no planning sheet at all, keeps
                // the model's current instance.
                var instance = GetInstance(PlanningModel.Instances, activeSheet?.InstanceCode) ?? PlanningModel.CurrentInstance;
                if (instance != null) {
                    PlanningModel.SetInstance(instance);
                }

                // Sheets kept with the legacy calendar are loaded again, which needs the context's
                // lists: the sheets follow the versions the first load brings.
                var calendarUpgrade = new CalendarUpgradeHelper(this, Sheets);
                if (calendarUpgrade.NeedsCalendarUpgrade()) {
                    PlanningModel.LoadSheetElements(Context);
                    PlanningModel.LoadSheets(SheetRequestType.Normal, Context);
                    PlanningModel.LoadSheets(SheetRequestType.Assumption, Context);
                    // Recorded so that the UpdateTaskPane call below compares against this context
                    // instead of loading every list again.
                    loadedContext = Context;
                    // The progress form is disposed when the upgrade returns or throws.
                    using (var progressForm = new RefreshProgressForm()) {
                        progressForm.Show();
                        calendarUpgrade.HandleUpgrade(progressForm);
                    }
                }

                // The keep-alive starts only after a successful log-on; doLogout and shut-down
                // stop it.
                SheetKeepAliveManager.Start(this);
                refreshUI();
                UpdateTaskPane();
                // Showing the pane comes last, after UpdateTaskPane has made sure the window has
                // one.
                SetActiveTaskPaneVisibility(true);
            });
        }

        public ICredential GetCredential(bool forceLogOn = false) {
            // A held credential is returned unless forceLogOn is set. A forced call prompts again.
            if (Credential != null && !forceLogOn) {
                return Credential;
            }

            // Without a configured connection there is no log-on, and null tells callers to stop.
            ConnectionInfo connection = connectionInfoClient.GetConnection();
            if (connection == null) {
                return null;
            }

            var loginViewClient = new LoginViewClient(new WebBrowserSizeTracker(sharedSettingsClient)) {
                ParentWindowInfoProvider = new ExcelWindowInfoProvider(this.Application),
            };

            // The connection tells how its users log on: with a user name and password, or on the
            // planning service's web log-in page (the default).
            LoginResult result;
            var userLoginProvider = new UserLoginProvider();
            // Provider ids are compared ignoring case. Any other id, including none, uses the
            // planning service's web log-in.
            if (string.Equals(connection.LoginProviderId, userLoginProvider.Id, StringComparison.OrdinalIgnoreCase)) {
                result = loginViewClient.GetCredential(userLoginProvider, Credential != null);
            } else {
                var provider = new PlanningLoginProvider(new ClientSettingsProvider());
                // SetConnectionInfo is asynchronous and is waited on here, which blocks Excel's
                // thread until it completes.
                provider.SetConnectionInfo(connection).GetAwaiter().GetResult();
                result = loginViewClient.GetCredential(provider, new LoginProvider[] { provider }, connectionInfoClient.GetConnections(), Credential != null, false);
            }
            // A cancelled prompt keeps any earlier credential, because Credential is replaced only
            // when a new one arrives.
            if (result?.Credential == null) {
                return null;
            }

            Credential = result.Credential;
            // The service address follows the connection just used; serverURL is null when the
            // connection has no data source URI.
            planningAPIUrl = connection.DataSourceUri;
            serverURL = planningAPIUrl?.AbsoluteUri;
            return Credential;
        }

        public void doLogout() {
            ExecuteWithUnhandledExceptionHandling(() => {
                // The user must agree to lose the active sheet's unsubmitted changes; declining
                // keeps the session as it is.
                if (!CanOverwriteCurrentSheet()) {
                    return;
                }

                // The service is told to drop the credential only when there is an instance to
                // address; otherwise the log-out is only local.
                if (Credential != null && PlanningModel.CurrentInstance != null) {
                    AdaptiveClient.InvalidateCredential(new LogoutRequest(), PlanningModel.CurrentInstance.GetInstanceCode(), this);
                }

                // Local state is cleared in every case: the keep-alive, the credential,
                // loadedContext, the model lists and every window's task pane. The next log-on
                // therefore loads everything again.
                SheetKeepAliveManager.Stop();
                Credential = null;
                loadedContext = null;
                PlanningModel.Clear();
                TaskPaneManager.ClearTaskPanes();
                refreshUI();
            });
        }

        /// <summary>
        /// True when the user is logged on and the session of the planning service is still open;
        /// an expired session asks the user to log on again.
        /// </summary>
        public bool IsOnlineSessionOK() {
            // Offline mode refuses with a message before any log-on is tried.
            if (OfflineMode) {
                ApplicationMessageBox.Show(Strings.OfflineModeNotSupportedMessage);
                return false;
            }

            if (!loggedIn()) {
                // When not logged on, the full log-on runs, and the result is whether it left a
                // credential.
                PerformLogin(false);
                return loggedIn();
            }

            // An expired session forces a new log-on prompt, and the result is true only when the
            // prompt gives a credential.
            if (PlanningSessionData.Instance.HasSessionTimedOut()) {
                return GetCredential(true) != null;
            }

            PlanningSessionData.Instance.SetLastActive();
            return true;
        }

        #endregion

        #region Sheet loading

        /// <summary>
        /// Loads the active sheet's selection from the planning service into the worksheet: headers,
        /// account rows and values, the named ranges, the styles and the stored grid.
        /// </summary>
        public void doQuery(bool switchedSheets, bool useOnlyLevel, bool retainChanges) {
            // Each load needs a live session, so this call may prompt for log-on.
            if (!IsOnlineSessionOK()) {
                return;
            }

            // With no planning sheet active, the active worksheet is marked as one and becomes
            // activeSheet first, even when the checks below then stop the load.
            AdaptiveSheet sheet = activeSheet ?? CreateAdaptiveSheet(ActiveWorksheet);
            if (sheet == null) {
                return;
            }

            SheetInfo sheetInfo = GetSheetInfo(sheet);
            Version version = GetActiveVersion(sheet);
            // A sheet with no chosen level falls back to the model's root level.
            string levelId = sheet.SelectedLevelId;
            if (string.IsNullOrEmpty(levelId)) {
                levelId = PlanningModel.RootLevel?.Id;
            }

            // A missing sheet, version or level ends the load silently, and the worksheet stays as
            // it was.
            if (sheetInfo == null || version == null || string.IsNullOrEmpty(levelId)) {
                return;
            }

            // The timing events bracket the request and the render. The early return on a service
            // error skips RefreshCompleted.
            var operation = new SheetOperationProperties(sheet.m_Sheet.Name, nameof(doQuery));
            TimingEventSource.Log.RefreshStarted(operation);
            using (new WaitCursor()) {
                // Sends the sheet's serial id, sheet id, level, selected account, view mode and
                // view state. It returns the grid bean, the account rows and, for cube sheets, the
                // structure used for the dimension header.
                SheetBeans.SheetBean bean = AdaptiveClient.ExcelPlanning(sheet, version, this, ParsingHelper.Parse<int>(sheet.SerialId),
                    sheetInfo.sheetId.ToString(CultureInfo.InvariantCulture), levelId, useOnlyLevel, switchedSheets, sheet.theSelectedAccount,
                    sheet.ViewByMode, sheet.ViewState, out string errorMessage, out AccountTree accountRows,
                    out ElvaVio.Planning.Client.ExcelPlanning.ExcelPlanningResponse sheetData,
                    out ElvaVio.Planning.Client.ExcelPlanning.ExcelPlanningResponse sheetStructure);
                // A null bean or any error message shows that message, and the worksheet keeps its
                // previous content.
                if (bean == null || !string.IsNullOrEmpty(errorMessage)) {
                    Utilities.standardErrorMsg(errorMessage);
                    return;
                }

                // Rendering goes through ExecuteAction, so Application_SheetChange does not handle
                // the values written here as user edits.
                ExecuteAction(() => RenderSheet(sheet, bean, accountRows, retainChanges));
                // A cube sheet gets a new dimension controller on each load, built from the
                // structure response.
                if (sheetInfo.type == APSheetType.Cube && sheetStructure != null) {
                    sheet.CubeDimLoader = new CubeDimensionController(this);
                    sheet.CubeDimLoader.loadHeader(sheetStructure);
                }
            }

            TimingEventSource.Log.RefreshCompleted(operation);
            // The shown count is compared with the shown count plus the truncated splits. For
            // example, 500 data rows and 120 truncated splits give "500 of 620" in the pane's
            // message.
            TaskPaneManager.CurrentTaskPaneViewModel?.SetTruncationInfo(sheet.TruncationEnabled, sheet.dataRows, sheet.dataRows + sheet.TruncatedSplitsCount);
            UpdateTaskPane();
            refreshUI();
        }

        /// <summary>
        /// Writes a loaded planning sheet into its worksheet.
        /// </summary>
        private void RenderSheet(AdaptiveSheet sheet, SheetBeans.SheetBean bean, AccountTree accountRows, bool retainChanges) {
            Excel.Worksheet worksheet = sheet.m_Sheet;
            // The sheet's state and then every worksheet cell are cleared, so no row from the
            // previous load remains.
            sheet.Clear(retainChanges);
            worksheet.Cells.Clear();
            sheet.grid = bean;
            sheet.accountRows = accountRows;
            sheet.measureGroups.Add(accountRows);
            // The index is rebuilt from FirstDataRow before any node's xlRow is read. The loops
            // below write only nodes whose xlRow is positive.
            accountRows.rebuildIndex(sheet.FirstDataRow);
            // dataRows counts every account row; doQuery later reports it as the shown row count.
            sheet.dataRows = accountRows.count;
            sheet.dataCols = bean.Columns;
            sheet.HasCurrentSerialId = true;
            sheet.CanAddCellNotes = bean.CanAddCellNotes;

            // A header cell takes the header's value, or its name when the value is null; columns
            // without a header stay empty.
            for (int column = sheet.FirstColumn; column <= sheet.LastColumn; column++) {
                var header = sheet.GetGridCellHeader(column);
                if (header != null) {
                    ((Excel.Range)worksheet.Cells[sheet.HeaderRow, column]).Value2 = header.value ?? header.name;
                }
            }

            foreach (AccountTreeNode node in accountRows.descendantsInOrder().Where(n => n.xlRow > 0)) {
                if (sheet.HasHeaderColumn) {
                    var nameCell = (Excel.Range)worksheet.Cells[node.xlRow, sheet.FirstColumn];
                    // The name cell is formatted as text before writing, so Excel keeps a name
                    // that looks like a number or date as typed. Level padding is prefixed to the
                    // name.
                    nameCell.NumberFormat = "@";
                    nameCell.Value2 = string.Concat(Utilities.getPadding(node.level), node.name);
                }

                for (int column = sheet.FirstDataColumn; column <= sheet.LastColumn; column++) {
                    var gridCell = sheet.GetGridCell(new CellAddress(node.xlRow, column));
                    // Only non-empty grid values are written; the rest stay blank after the clear
                    // above.
                    if (gridCell != null && !string.IsNullOrEmpty(gridCell.value)) {
                        ((Excel.Range)worksheet.Cells[node.xlRow, column]).Value2 = gridCell.value;
                    }
                }
            }

            // After the values are in place, the ranges, the grid, the account tree and the change
            // list are stored with the sheet, before any styling.
            sheet.UpdateSheetRanges();
            sheet.saveGrid(bean);
            sheet.PersistAccountTree();
            sheet.SerializeChangeObjects();
            // Formatting runs in a second pass over the same rows, once the stored state is
            // written.
            foreach (AccountTreeNode node in accountRows.descendantsInOrder().Where(n => n.xlRow > 0)) {
                sheet.ApplyRowFormatting(node.xlRow);
            }

            sheet.ApplyHeaderIndicators();
            // Grouping follows the sheet's saved setting, which groupAccounts records.
            groupAccounts(sheet.groupAccountsSetting);
            // With retainChanges, the unsubmitted changes are merged back over the freshly loaded
            // values, and a conflict handler for this sheet settles conflicts.
            if (retainChanges) {
                new SheetMerger(sheet, new ChangeConflictHandler(sheet)).ProcessChanges();
            }
        }

        /// <summary>
        /// Loads the active sheet again; changes not yet submitted are kept.
        /// </summary>
        public void doRefreshSheet() {
            ExecuteWithUnhandledExceptionHandling(() => {
                if (!ActionAllowed()) {
                    return;
                }

                // Same sheet, whole level scope, and unsubmitted changes kept (retainChanges
                // true).
                doQuery(false, false, true);
            });
        }

        /// <summary>
        /// Loads the model lists (versions, levels, accounts, sheets) of the active context again.
        /// </summary>
        public void RefreshModel() {
            ExecuteWithUnhandledExceptionHandling(() => {
                if (!IsOnlineSessionOK()) {
                    return;
                }

                // Clearing loadedContext makes this a full load. It is set again only after the
                // load returns, so a failing load leaves it null and the next UpdateTaskPane loads
                // everything.
                loadedContext = null;
                PlanningModel.LoadSheetElements(Context);
                loadedContext = Context;
                UpdateTaskPane();
                refreshUI();
            });
        }

        public void UpgradeRefresh(ISheet sheet, bool merge, IDictionary<string, int> legacyTimeMap) {
            // Only planning sheets of this add-in can be upgraded.
            if (!(sheet is AdaptiveSheet adaptiveSheet)) {
                throw new ArgumentException("The sheet is not a planning sheet of this add-in.", nameof(sheet));
            }

            // The sheet's formulas are copied before the reload clears the cells. They are
            // upgraded with legacyTimeMap and then applied again after the load.
            var formulas = ExcelFormulaHelper.GetCopyOfExcelFormulasOnSheet(this, adaptiveSheet).ToList();
            new ExcelFormulaLegacyCalendarUpgrader(adaptiveSheet, legacyTimeMap, formulas).Upgrade();
            // The upgraded sheet becomes the active one, so doQuery loads it rather than the sheet
            // Excel shows.
            activeSheet = adaptiveSheet;
            doQuery(false, false, merge);
            // merge decides both whether doQuery keeps unsubmitted changes and how the copied
            // formulas are applied back.
            ExcelFormulaHelper.ApplyFormulasToSheet(adaptiveSheet, formulas, !merge, merge);
        }

        #endregion

        #region Submit

        /// <summary>
        /// Sends the changes of the active sheet to the planning service and loads the sheet again.
        /// </summary>
        public void DoSubmit() {
            ExecuteWithUnhandledExceptionHandling(() => {
                // ActionAllowed runs first, so activeSheet is known to be non-null when its
                // ChangeList is read. The session check comes before the change check, so the
                // log-on prompt can appear even when there is nothing to submit.
                if (!ActionAllowed() || !IsOnlineSessionOK() || !activeSheet.ChangeList.HasChanges) {
                    return;
                }

                // The user may stop the submit when the sheet has bad formulas.
                if (!activeSheet.ConfirmSubmitIfBadFormulas()) {
                    return;
                }

                // Dimension changes are validated before sending. Any invalid ones are listed in
                // the window's message pane, and nothing is sent.
                var invalidChanges = new SheetUpdateValidator(activeSheet, Instance, this, AdaptiveClient, activeSheet.m_Sheet.Name).ValidateDimensionChanges();
                if (invalidChanges?.Any() == true) {
                    TaskPaneManager.ShowMessages(Application.ActiveWindow, invalidChanges);
                    return;
                }

                var operation = new SheetOperationProperties(activeSheet.m_Sheet.Name, nameof(DoSubmit));
                TimingEventSource.Log.SubmitStarted(operation);
                bool committed;
                string errorMessage;
                using (new WaitCursor()) {
                    // Sends the sheet's version, sheet id, level and selected account, plus the
                    // cube view state as XML for cube sheets and null for others.
                    committed = AdaptiveClient.CsvCommit(activeSheet, GetSheetVersionId(activeSheet), this, GetSheetId(activeSheet),
                        activeSheet.LevelId, activeSheet.theSelectedAccount, out errorMessage, activeSheet.CubeViewState?.ToXml(activeSheet.ViewState));
                }

                TimingEventSource.Log.SubmitCompleted(operation);
                // A failed commit keeps the change list, so nothing is lost. An empty error
                // message falls back to the generic message naming the sheet.
                if (!committed) {
                    Utilities.standardErrorMsg(string.IsNullOrEmpty(errorMessage)
                        ? string.Format(CultureInfo.CurrentCulture, Strings.SavingValuesError, activeSheet.m_Sheet.Name)
                        : errorMessage);
                    return;
                }

                // After a successful commit, the change list is emptied and stored empty before
                // the reload, so doQuery without retainChanges drops nothing unsent.
                activeSheet.ChangeList.Clear();
                activeSheet.SerializeChangeObjects();
                ChangedSheetsManager.RemoveCalculatedSheet(activeSheet);
                doQuery(false, false, false);
            });
        }

        public void TrackSubmitTelemetry() {
            // Does nothing without an active planning sheet or a credential.
            if (activeSheet == null || !loggedIn()) {
                return;
            }

            // The change count is read at call time under the DoSubmit name, so after a successful
            // DoSubmit it would be zero.
            var request = new PerformanceRequest {
                ContainerId = GetSheetId(activeSheet),
                Results = new[] {
                    new PerformanceResult {
                        Name = nameof(DoSubmit),
                        NumericResults = new[] { new KeyValuePair<string, long>("ChangeCount", activeSheet.ChangeList.ChangeCount) },
                    },
                },
            };
            AdaptiveClient.TrackTelemetry(request, activeSheet.InstanceCode, this);
        }

        #endregion

        #region Rows, splits and view mode

        public void OnAddRowButtonClick() {
            ExecuteWithUnhandledExceptionHandling(() => {
                if (!ActionAllowed() || !IsOnlineSessionOK()) {
                    return;
                }

                // The row is the account row under the first row of the Excel selection. It may be
                // null, and AddRow receives it as it is.
                AccountTreeNode row = SelectedAccountRow();
                activeSheet.CreateModelSheetController().AddRow(row);
                refreshUI();
            });
        }

        public void OnDeleteRowButtonClick() {
            ExecuteWithUnhandledExceptionHandling(() => {
                if (!ActionAllowed() || !IsOnlineSessionOK()) {
                    return;
                }

                AccountTreeNode row = SelectedAccountRow();
                // A selection outside the account rows does nothing.
                if (row != null) {
                    activeSheet.CreateModelSheetController().DeleteRow(row);
                    refreshUI();
                }
            });
        }

        public void SplitRow() {
            ExecuteWithUnhandledExceptionHandling(() => {
                if (!ActionAllowed() || !IsOnlineSessionOK()) {
                    return;
                }

                AccountTreeNode row = SelectedAccountRow();
                if (row != null) {
                    activeSheet.CreateModelSheetController().SplitRow(row);
                    refreshUI();
                }
            });
        }

        /// <summary>
        /// Switches the active sheet between viewing by account and viewing the selected account by
        /// plan (level), and loads it again. Viewing by plan starts at the root's uncategorized level.
        /// </summary>
        public void ToggleViewByMode() {
            ExecuteWithUnhandledExceptionHandling(() => {
                // Switching reloads the sheet, so unsubmitted changes must be given up first.
                if (!ActionAllowed() || !CanOverwriteCurrentSheet()) {
                    return;
                }

                // Going back to viewing by account clears the selected account.
                if (activeSheet.ViewByMode == ViewMode.ViewByPlan) {
                    activeSheet.ViewByMode = ViewMode.ViewByAccount;
                    activeSheet.theSelectedAccount = null;
                } else {
                    // Viewing by plan needs an account row under the selection; with none there is
                    // no switch and no reload.
                    AccountTreeNode row = SelectedAccountRow();
                    if (row == null) {
                        return;
                    }

                    // The account id is stored with its prefixes removed.
                    activeSheet.theSelectedAccount = Utilities.RemoveIdPrefixes(row.acctId);
                    activeSheet.SelectedAccountName = row.name;
                    activeSheet.ViewByMode = ViewMode.ViewByPlan;
                    // The level moves to the view-by-plan level only when its id is known;
                    // otherwise the current level stays.
                    if (!string.IsNullOrEmpty(ViewByPlanLevelId)) {
                        SelectedLevel = ViewByPlanLevel;
                        SelectedLevelId = ViewByPlanLevelId;
                    }
                }

                doQuery(true, false, false);
            });
        }

        public void groupAccounts(bool group) {
            if (activeSheet == null) {
                return;
            }

            // The setting is stored even when the sheet has no rows yet, so the next render
            // applies it.
            activeSheet.groupAccountsSetting = group;
            ExecuteWithoutEvents(() => {
                if (group && activeSheet.accountRows != null) {
                    ExcelAddinUtilities.groupAccounts(activeSheet.m_Sheet, activeSheet.accountRows);
                } else if (activeSheet.dataRows > 0) {
                    // Ungrouping covers only the data rows. For example, FirstDataRow 5 and 10
                    // data rows give the range "5:14".
                    ExcelAddinUtilities.unGroupRange(activeSheet.m_Sheet, string.Format(CultureInfo.InvariantCulture, "{0}:{1}", activeSheet.FirstDataRow, activeSheet.FirstDataRow + activeSheet.dataRows - 1));
                }
            });
        }

        /// <summary>
        /// Called for each editable row after it is styled: the cells of the row that hold changes
        /// not yet submitted get the change style again, so they stay marked after a refresh.
        /// </summary>
        public void processRowPostLanding(AccountTreeNode row, AdaptiveSheet sheet) {
            // A row without an account id, or without changes, keeps the style it was just given.
            if (row == null || sheet == null || string.IsNullOrEmpty(row.acctId) || !sheet.ChangeList.RowHasChanges(row.acctId)) {
                return;
            }

            for (int column = sheet.FirstDataColumn; column <= sheet.LastColumn; column++) {
                ColumnId columnId = sheet.GetColumnId(column);
                // Cell notes alone do not get the change style, and columns without a column id
                // are skipped.
                if (columnId != null && sheet.ChangeList.HasChangeNotCellNote(row.acctId, columnId)) {
                    Styles.styleChange((Excel.Range)sheet.m_Sheet.Cells[row.xlRow, column]);
                }
            }
        }

        private AccountTreeNode SelectedAccountRow() {
            var selection = Application.Selection as Excel.Range;
            // Every caller checks ActionAllowed first, so activeSheet is not null here. A null
            // selection, such as a selected chart, gives no row.
            return selection == null ? null : activeSheet.xlRowToAcctRow(selection.Row);
        }

        #endregion

        #region Dimensions, display options and filters

        public bool ShouldSelectDimensionBeEnabled() {
            // Needs a credential, a loaded planning sheet and no cell being edited.
            if (!loggedIn() || activeSheet?.grid == null || editMode) {
                return false;
            }

            var selection = Application.Selection as Excel.Range;
            // Exactly one cell must be selected.
            if (selection == null || selection.Count != 1) {
                return false;
            }

            // The cell must sit in a dimension column, inside the data range, and must not be
            // read-only.
            var header = activeSheet.GetGridCellHeader(selection.Column);
            return header != null && header.type == SheetBeans.Header.ColType.dimension
                   && activeSheet.IsCellInDataRange(new CellAddress(selection.Row, selection.Column))
                   && !activeSheet.IsCellReadOnly(new CellAddress(selection.Row, selection.Column));
        }

        /// <summary>
        /// Lets the user pick a dimension value for the selected cell and enters it there; the
        /// change handling takes the picked value's id.
        /// </summary>
        public void ShowSelectDimension() {
            ExecuteWithUnhandledExceptionHandling(() => {
                if (!ShouldSelectDimensionBeEnabled() || !IsOnlineSessionOK()) {
                    return;
                }

                var selection = (Excel.Range)Application.Selection;
                var address = new CellAddress(selection.Row, selection.Column);
                // The valid values depend on the cell; with none, no dialog is shown.
                var values = activeSheet.GetValidDimensionValuesForCell(activeSheet.GetPlanningCell(address))?.ToList();
                if (values == null || values.Count == 0) {
                    return;
                }

                var header = activeSheet.GetGridCellHeader(selection.Column);
                // The dialog's title is the column header's name.
                TreeItem picked = SelectDimension(header?.name, new DimensionValuesTreeHelper().BuildTree(values, null));
                try {
                    // Only a picked DimensionValue is written, as its code. The write raises
                    // SheetChange, whose handling reads selectedDimensionValueId before resetting
                    // it. A picked plan value sets the id in SelectDimension but writes nothing
                    // here.
                    if ((picked?.Value as TreeItem<ElvaVio.Planning.Client.ExcelPlanning.DimensionValue>)?.Value is ElvaVio.Planning.Client.ExcelPlanning.DimensionValue value) {
                        selection.Value2 = value.Code;
                    }
                } finally {
                    // Resets again for the paths where no write happened, such as a cancelled
                    // dialog, so the id never outlives this command.
                    dimensionDialogShown = false;
                    selectedDimensionValueId = null;
                }
            });
        }

        /// <summary>
        /// Shows the values in a tree dialog and returns the picked item, or null. The picked
        /// value's id stays available to the change handling (SelectedDimensionValueId) until the
        /// change that enters it is handled.
        /// </summary>
        public TreeItem SelectDimension(string dimensionLabelText, BuildTreeResult treeResult) {
            if (treeResult == null) {
                throw new ArgumentNullException(nameof(treeResult));
            }

            // The flag stays set until the change handling or the caller resets it. The id is
            // cleared so that an earlier pick cannot carry over.
            dimensionDialogShown = true;
            selectedDimensionValueId = null;
            TreeItem picked;
            using (var form = new Form { Text = dimensionLabelText, Width = 320, Height = 420, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            using (var tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false }) {
                tree.Nodes.AddRange(treeResult.Tree.Select(CreateTreeNode).ToArray());
                // Double-clicking a node closes the dialog with OK, and the tree's selected node
                // then gives the pick.
                tree.NodeMouseDoubleClick += (sender, e) => form.DialogResult = DialogResult.OK;
                form.Controls.Add(tree);
                // The item is read back from the node's Tag, set in CreateTreeNode. Any result
                // other than OK, or no selected node, gives null.
                picked = form.ShowDialog(ApplicationMessageBox.DefaultOwner) == DialogResult.OK ? tree.SelectedNode?.Tag as TreeItem : null;
            }

            // An item that is not selectable counts as no pick.
            if (picked != null && !picked.IsSelectable) {
                picked = null;
            }

            // The id comes from the wrapped value: a DimensionValue's id, otherwise a PlanValue's
            // id, otherwise null.
            selectedDimensionValueId = (picked?.Value as TreeItem<ElvaVio.Planning.Client.ExcelPlanning.DimensionValue>)?.Value is ElvaVio.Planning.Client.ExcelPlanning.DimensionValue dimensionValue ? dimensionValue.Id
                : (picked?.Value as TreeItem<ElvaVio.Planning.Client.ExcelPlanning.PlanValue>)?.Value is ElvaVio.Planning.Client.ExcelPlanning.PlanValue planValue ? planValue.Id
                : (int?)null;
            return picked;
        }

        /// <summary>
        /// Builds the node tree recursively with the same shape as the items; each node's Tag holds
        /// its item.
        /// </summary>
        private static TreeNode CreateTreeNode(TreeItem item) {
            var node = new TreeNode(item.Name) { Tag = item };
            node.Nodes.AddRange(item.Children.Select(CreateTreeNode).ToArray());
            return node;
        }

        public bool ShouldDisplayOptionsBeEnabled() {
            // Needs a credential, a sheet with a view state, no cell being edited and online mode.
            return loggedIn() && activeSheet?.ViewState != null && !editMode && !OfflineMode;
        }

        /// <summary>
        /// Shows the display options of the active sheet; accepted options load the sheet again.
        /// </summary>
        public void ShowDisplayOptions() {
            ExecuteWithUnhandledExceptionHandling(() => {
                if (!ShouldDisplayOptionsBeEnabled() || !CanOverwriteCurrentSheet()) {
                    return;
                }

                // The time structure of the sheet's version gives the periods and the top of the
                // strata chain.
                var timeOutput = AdaptiveClient.ExportTime(activeSheet.InstanceCode, this, activeSheet.Version);
                var strata = new List<Stratum>();
                // The strata form a chain through ChildStratum, flattened here from the top. For
                // example, strata A → B → C give the list [A, B, C].
                for (Stratum stratum = timeOutput?.Stratum; stratum != null; stratum = stratum.ChildStratum) {
                    strata.Add(stratum);
                }

                // The sheet's coarsest and finest stratum ids pick the highest and lowest strata.
                // An id that matches none falls back to the first or last stratum, or to null when
                // the chain is empty.
                var info = new DisplayOptionsInfo {
                    ViewState = activeSheet.ViewState,
                    Version = activeSheet.Version,
                    SheetType = getActiveSheetType(),
                    Instance = SelectedInstance,
                    VersionsTree = PlanningModel.VersionsTree,
                    Periods = timeOutput?.Periods,
                    Stratum = timeOutput?.Stratum,
                    HighestStratum = strata.FirstOrDefault(s => s.Id == activeSheet.CoarsestStratumId.ToString(CultureInfo.InvariantCulture)) ?? strata.FirstOrDefault(),
                    LowestStratum = strata.FirstOrDefault(s => s.Id == activeSheet.FinestStratumId.ToString(CultureInfo.InvariantCulture)) ?? strata.LastOrDefault(),
                };
                using (var form = new DisplayOptionsForm(info)) {
                    if (form.ShowDialog(ApplicationMessageBox.DefaultOwner) == DialogResult.OK) {
                        // Only OK reloads the sheet.
                        doQuery(false, false, false);
                    }
                }
            });
        }

        public bool ShouldSheetFiltersBeEnabled() {
            return loggedIn() && activeSheet != null && !editMode && !OfflineMode && GetSheetInfo(activeSheet) != null;
        }

        /// <summary>
        /// Opens the filters page of the active sheet in the browser.
        /// </summary>
        public void ShowSheetFilters() {
            ExecuteWithUnhandledExceptionHandling(() => {
                if (!ShouldSheetFiltersBeEnabled() || !IsOnlineSessionOK()) {
                    return;
                }

                // The sheet and version ids are parsed to integers for the request.
                var parameters = new SheetFiltersParameters {
                    SheetId = ParsingHelper.Parse<int>(GetSheetId(activeSheet)),
                    VersionId = ParsingHelper.Parse<int>(GetSheetVersionId(activeSheet)),
                };
                var result = AdaptiveClient.GetSheetFiltersUri(activeSheet.InstanceCode, this, parameters);
                if (result?.Success == true) {
                    // The URI is opened with the system's default handler. The returned process
                    // object, which may be null, is disposed at once without waiting.
                    using (System.Diagnostics.Process.Start(result.Uri.AbsoluteUri)) {
                    }
                } else if (!string.IsNullOrEmpty(result?.Message)) {
                    // A failure with a message shows it; a failure without one shows nothing.
                    ApplicationMessageBox.Show(result.Message, MessageBoxButtons.OK);
                }
            });
        }

        /// <summary>
        /// Lists the rows the planning service refused because the user may not plan on their
        /// dimension values.
        /// </summary>
        public void ShowDacCheckFailedRowsMessages(IEnumerable<string> failedRowIds, AdaptiveSheet sheet) {
            if (sheet == null) {
                throw new ArgumentNullException(nameof(sheet));
            }

            // The messages are keyed by the sheet's stored key, parsed as a Guid.
            Guid.TryParse(readAdaptiveSheetGUID(sheet.m_Sheet), out Guid sheetKey);
            var messages = new List<DocumentMessage>();
            // A null list gives no messages, but the message pane is still asked to show. A row id
            // with no Excel row points its message at row 0 in the sheet's first column.
            foreach (string rowId in failedRowIds ?? Enumerable.Empty<string>()) {
                int? row = sheet.GetExcelRowNumber(rowId);
                messages.Add(new DocumentMessage<Guid>(Strings.DacCheckFailedMessage, ResultMessageType.Error, sheetKey, sheet.m_Sheet.Name, row ?? 0, sheet.FirstColumn));
            }

            TaskPaneManager.ShowMessages(Application.ActiveWindow, messages);
        }

        public void CloseCurrentMessageListBox() {
            TaskPaneManager.CloseMessagesList(Application.ActiveWindow);
        }

        #endregion

        #region Task pane

        public RibbonViewModel getRibbonViewModel() {
            // Builds a new view model on each call: one for the active planning sheet when there
            // is one, otherwise one for the session alone.
            return activeSheet != null ? new RibbonViewModel(this, activeSheet) : new RibbonViewModel(this);
        }

        public void SetActiveTaskPaneVisibility(bool visible) {
            var viewModel = TaskPaneManager.CurrentTaskPaneViewModel;
            if (viewModel != null) {
                viewModel.IsVisible = visible;
            }

            var taskPane = TaskPaneManager.CurrentTaskPane;
            if (taskPane != null) {
                // The pane is shown only when IsTaskPaneVisible also allows it, while the view
                // model records the request as it is; the ribbon checkbox is refreshed either way.
                taskPane.Visible = visible && IsTaskPaneVisible;
            }

            m_ribbon?.InvalidateShowTaskPaneCheckBox();
        }

        /// <summary>
        /// Creates the task pane of the active window when the user is logged on and it has none.
        /// </summary>
        private void EnsureTaskPane() {
            if (!loggedIn() || Application.ActiveWindow == null) {
                return;
            }

            // A pane is created only when the active workbook view has none; it is built with the
            // planning model.
            if (!TaskPaneManager.WorkbookHasTaskPane(ActivePlanningViewInfo)) {
                TaskPaneManager.CreateNewTaskPane(Application.ActiveWindow, PlanningModel);
            }

            if (m_ribbon != null) {
                // The ribbon's show-pane checkbox becomes usable once a pane exists.
                m_ribbon.ShowTaskPaneCheckboxEnabled = true;
            }
        }

        /// <summary>
        /// Loads the lists that the active context changed and shows it in the task pane, which is
        /// shown or hidden as the sheet type asks.
        /// </summary>
        private void UpdateTaskPane() {
            if (!loggedIn()) {
                return;
            }

            SheetContext context = Context;
            // With nothing loaded yet, every list loads; otherwise the model compares the two
            // contexts and loads what changed.
            if (loadedContext == null) {
                PlanningModel.LoadSheetElements(context);
            } else {
                PlanningModel.LoadSheetElements(context, loadedContext);
            }

            // Before any version or level is chosen, the sheet lists follow the default version
            // and root level that the load above brought.
            SheetContext loaded = Context;
            // For example, before a version is chosen, context.Version is null. If the load set a
            // default version and root level, the sheet lists load for that context, and it
            // becomes loadedContext.
            if ((context.Version == null || string.IsNullOrEmpty(context.LevelId)) && loaded.Version != null && !string.IsNullOrEmpty(loaded.LevelId)) {
                PlanningModel.LoadSheets(SheetRequestType.Normal, loaded);
                PlanningModel.LoadSheets(SheetRequestType.Assumption, loaded);
                context = loaded;
            }

            loadedContext = context;
            EnsureTaskPane();
            TaskPaneManager.UpdateTaskPaneContext(ActivePlanningViewInfo);

            var taskPane = TaskPaneManager.CurrentTaskPane;
            if (taskPane != null) {
                // The helper decides from the sheet type and the pane's current visibility. Hide
                // hides the pane, Restore returns it to IsTaskPaneVisible, and any other action
                // leaves it as it is.
                var action = taskPaneVisibilityHelper.GetVisibilityAction(GetCurrentSheetType(), TaskPaneType.Planning, taskPane.Visible);
                if (action == VisibilityAction.Hide) {
                    taskPane.Visible = false;
                } else if (action == VisibilityAction.Restore) {
                    taskPane.Visible = IsTaskPaneVisible;
                }
            }
        }

        #endregion

        #region IPlanningSheetController

        public void SetLevelAndRefresh(Level level) {
            if (level == null) {
                throw new ArgumentNullException(nameof(level));
            }

            SelectedLevel = level.Name;
            SelectedLevelId = level.Id;
            // A planning sheet reloads only when every selection the ribbon needs is made;
            // otherwise the new level waits with the other selections.
            if (activeSheet != null && SelectionsComplete()) {
                doQuery(false, false, false);
            } else if (activeSheet == null && loadedContext != null) {
                // With no planning sheet active, the choice changes the sheets the pane offers.
                PlanningModel.LoadSheetElements(Context, loadedContext);
                loadedContext = Context;
            }
        }

        public void SetSelectedCubeDimensionValue(CubeDimension cubeDimension, CubeDimensionValue value) {
            if (cubeDimension == null) {
                throw new ArgumentNullException(nameof(cubeDimension));
            }

            if (activeSheet?.CubeViewState == null) {
                throw new InvalidOperationException("The active sheet is not a cube sheet.");
            }

            // The member is keyed by the dimension id as invariant text, and a null value stores
            // null for that dimension. The reload runs without asking about unsubmitted changes.
            activeSheet.CubeViewState.SelectedMembers[cubeDimension.Id.ToString(CultureInfo.InvariantCulture)] = value?.Id;
            doQuery(false, false, false);
        }

        public void SetVersion(Version version) {
            if (version == null) {
                throw new ArgumentNullException(nameof(version));
            }

            // With no planning sheet, the name goes to the session field that CreateAdaptiveSheet
            // copies to the next new sheet.
            if (activeSheet != null) {
                activeSheet.theSelectedVersion = version.Name;
            } else {
                theSelectedVersion = version.Name;
            }

            if (activeSheet != null && SelectionsComplete()) {
                doQuery(false, false, false);
            } else if (activeSheet == null && loadedContext != null) {
                PlanningModel.LoadSheetElements(Context, loadedContext);
                loadedContext = Context;
            }
        }

        public void SetAccount(Account account) {
            if (account == null) {
                throw new ArgumentNullException(nameof(account));
            }

            // Without a planning sheet, the account is not stored anywhere and the call does
            // nothing.
            if (activeSheet == null) {
                return;
            }

            activeSheet.theSelectedAccount = account.Id;
            activeSheet.SelectedAccountName = account.Name;
            if (SelectionsComplete()) {
                doQuery(false, false, false);
            }
        }

        /// <summary>
        /// True when the active sheet has no unsubmitted changes, or the user agrees to lose them.
        /// </summary>
        public bool CanOverwriteCurrentSheet() {
            if (activeSheet == null || !activeSheet.ChangeList.HasChanges) {
                return true;
            }

            return ShowOverridePrompt();
        }

        public bool ShowOverridePrompt() {
            return ApplicationMessageBox.Show(Strings.OverwriteChangesWarning, MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        public bool CanSelectVersion(Version version) {
            // Header versions are never selectable. For other versions the user may be asked to
            // lose unsubmitted changes, so this check can show a prompt.
            return version != null && version.VersionType != VersionType.Header && CanOverwriteCurrentSheet();
        }

        public bool ChangeSheetSelection(string sheetName, bool reload) {
            // Only names in the model's sheet list are accepted.
            if (string.IsNullOrEmpty(sheetName) || !PlanningModel.Sheets.ContainsKey(sheetName)) {
                return false;
            }

            // Without an active planning sheet, the active worksheet becomes one even when reload
            // is false.
            AdaptiveSheet sheet = activeSheet ?? CreateAdaptiveSheet(ActiveWorksheet);
            if (sheet == null || (reload && !CanOverwriteCurrentSheet())) {
                return false;
            }

            // switched is computed before the names are overwritten, and the old name is kept as
            // the previous sheet.
            bool switched = sheet.theSelectedSheet != sheetName;
            sheet.thePreviousSelectedSheet = sheet.theSelectedSheet;
            sheet.theSelectedSheet = sheetName;
            sheet.theSelectedSheetId = PlanningModel.Sheets[sheetName].sheetId.ToString(CultureInfo.InvariantCulture);
            // Choosing a normal sheet stores "-1" as the assumption, and
            // AssumptionSelectionChanged does the reverse, so only one of the two names is set at
            // a time.
            sheet.theSelectedAssumption = "-1";
            // The choice counts as made, and true is returned, whether or not a load follows.
            if (reload && SelectionsComplete()) {
                doQuery(switched, false, false);
            }

            return true;
        }

        public bool AssumptionSelectionChanged(string assumptionName, bool reload) {
            if (string.IsNullOrEmpty(assumptionName) || !PlanningModel.Assumptions.ContainsKey(assumptionName)) {
                return false;
            }

            AdaptiveSheet sheet = activeSheet ?? CreateAdaptiveSheet(ActiveWorksheet);
            if (sheet == null || (reload && !CanOverwriteCurrentSheet())) {
                return false;
            }

            // switched compares against the previous assumption before it is replaced; the sheet
            // id then comes from the assumption list.
            bool switched = sheet.theSelectedAssumption != assumptionName;
            sheet.theSelectedAssumption = assumptionName;
            sheet.theSelectedSheet = "-1";
            sheet.theSelectedSheetId = PlanningModel.Assumptions[assumptionName].sheetId.ToString(CultureInfo.InvariantCulture);
            if (reload && SelectionsComplete()) {
                doQuery(switched, false, false);
            }

            return true;
        }

        public void SetInstance(Instance instance) {
            if (instance == null) {
                throw new ArgumentNullException(nameof(instance));
            }

            // Choosing the current instance again does nothing once an instance is selected.
            if (instance.Equals(PlanningModel.CurrentInstance) && SelectedInstance != null) {
                return;
            }

            PlanningModel.SetInstance(instance);
            SelectedInstance = instance;
            // A new instance makes the loaded lists stale, so loadedContext is cleared and the
            // task pane loads every list again.
            loadedContext = null;
            UpdateTaskPane();
        }

        #endregion

        #region ISessionInformation

        public void NotifySheetChanged() {
            if (activeSheet != null) {
                // Each change is stored with the sheet at once, and the submit button is then
                // re-evaluated.
                activeSheet.SerializeChangeObjects();
            }

            m_ribbon?.InvalidateSubmitButton();
        }

        /// <summary>
        /// Runs the action with Excel's events, screen updating and calculation off, and restores
        /// them afterwards.
        /// </summary>
        public void ExecuteAction(Action action) {
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }

            // The caller's screen-updating state is restored rather than forced on, so nested
            // calls leave it off until the outermost call returns.
            bool screenUpdating = Application.ScreenUpdating;
            Application.ScreenUpdating = false;
            try {
                ExecuteWithoutEvents(() => ExecuteWithoutCalculate(action));
            } finally {
                Application.ScreenUpdating = screenUpdating;
            }
        }

        #endregion

        #region IUpdateClient

        public string ApplicationName => ProductInfo.ProductNameShort;

        /// <summary>
        /// The update site set in the install registry key, or null when there is none.
        /// </summary>
        public Uri UpdateLocation => Uri.TryCreate(ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.UpdateUrl), UriKind.Absolute, out Uri updateUrl) ? updateUrl : null;

        public string CustomUpdateMessageSegment => null;

        public bool IsMachineInstallation => ConfigurationInfo.Instance.IsMachineInstallation;

        /// <summary>
        /// The hours between update checks set in the registry; null when unset (or negative).
        /// </summary>
        public int? UpdateCheckInterval {
            get {
                // -1 is the default for an unset value. For example, 24 gives 24 hours, 0 stays 0,
                // and any negative value gives null.
                int hours = ApplicationRegistry.GetIntValue(ApplicationRegistry.Entry.UpdateCheckInterval, -1);
                return hours >= 0 ? hours : (int?)null;
            }
        }

        /// <summary>
        /// Update data is kept as one binary registry value; ClearUpdateData deletes it.
        /// </summary>
        public void SaveUpdateData(byte[] data) {
            ApplicationRegistry.SetBinaryValue(ApplicationRegistry.Entry.UpdateData, data);
        }

        public byte[] GetUpdateData() {
            return ApplicationRegistry.GetBinaryValue(ApplicationRegistry.Entry.UpdateData);
        }

        public void ClearUpdateData() {
            ApplicationRegistry.DeleteValue(ApplicationRegistry.Entry.UpdateData);
        }

        public void DisplayMessage(string message) {
            ApplicationMessageBox.Show(message);
        }

        public bool DisplayYesNoMessage(string message) {
            return ApplicationMessageBox.Show(message, MessageBoxButtons.YesNo) == DialogResult.Yes;
        }

        public void CloseApplication() {
            Application.Quit();
        }

        /// <summary>
        /// Asks to submit or drop the changes of every planning sheet before Excel closes for an
        /// update; declining cancels the close.
        /// </summary>
        public void BeforeClose(SimpleCancellationToken cancellationToken) {
            if (cancellationToken == null) {
                throw new ArgumentNullException(nameof(cancellationToken));
            }

            if (Sheets.Any(s => s.ChangeList.HasChanges) && !ShowOverridePrompt()) {
                cancellationToken.Cancel();
            }
        }

        public bool IsUserAdmin() {
            return SecurityUtility.IsUserAdmin();
        }

        /// <summary>
        /// Checks the update site, when one is set, and offers to install an available update.
        /// </summary>
        private void CheckForUpdate() {
            if (UpdateLocation == null) {
                return;
            }

            var updater = new ProductUpdater(this);
            // Both the check and the install run on the start-up thread.
            if (updater.CheckForDetailedUpdate().IsUpdateAvailable) {
                updater.TryInstallUpdate();
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Shows an exception that a ribbon or event callback did not handle.
        /// </summary>
        public static void WarnOnUnhandledException(Exception exception) {
            if (exception == null) {
                return;
            }

            // Only the message is shown; ExecuteWithUnhandledExceptionHandling logs the exception
            // before calling this.
            ApplicationMessageBox.Show(exception.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void ExecuteWithUnhandledExceptionHandling(Action action) {
            try {
                // Critical exceptions propagate to the caller. Any other exception is logged and
                // shown, so the Excel event or ribbon command returns normally.
                action();
            } catch (Exception exception) when (!exception.IsCriticalException()) {
                Logger.LogException(exception);
                WarnOnUnhandledException(exception);
            }
        }

        /// <summary>
        /// True when a planning action may run now: logged on, a planning sheet active and no cell
        /// being edited.
        /// </summary>
        private bool ActionAllowed() {
            return loggedIn() && activeSheet != null && !editMode;
        }

        private bool SelectionsComplete() {
            // A fresh ribbon view model is built, so the check sees the current selections of the
            // active sheet.
            return getRibbonViewModel().SelectionsComplete();
        }

        public void refreshUI() {
            m_ribbon?.refreshRibbonFace();
        }

        private SheetContext GetActiveSheetContext(AdaptiveSheet sheet) {
            // A planning sheet builds its context from its own selections. Without one, the
            // session's choices are used, falling back to the model's root level.
            if (sheet != null) {
                return AdaptiveSheetContextBuilder.CreateSheetContext(sheet, PlanningModel.CurrentInstance);
            }

            return new SheetContext {
                Instance = PlanningModel?.CurrentInstance,
                Version = GetActiveVersion(null),
                Level = selectedLevel ?? PlanningModel?.RootLevel?.Name,
                LevelId = selectedLevelId ?? PlanningModel?.RootLevel?.Id,
                SheetType = APSheetType.Unknown,
            };
        }

        private static Instance GetInstance(IEnumerable<Instance> instances, string instanceCode) {
            if (instances == null || string.IsNullOrEmpty(instanceCode)) {
                return null;
            }

            // Child instances are searched too, matching by instance code.
            return instances.FirstOrDefaultRecursive(i => i.GetInstanceCode() == instanceCode, i => i.Children);
        }

        private SheetType GetCurrentSheetType() {
            Excel.Worksheet worksheet = ActiveWorksheet;
            // A reporting mark wins over a planning mark, and a worksheet with neither is None.
            // The planning lookup may create and register the sheet object.
            if (!string.IsNullOrEmpty(getAdaptiveReportingCustomPropertyValue(worksheet))) {
                return SheetType.Reporting;
            }

            return RetrieveExistingAdaptiveSheet(worksheet) != null ? SheetType.Planning : SheetType.None;
        }

        /// <summary>
        /// True when the reporting add-in is loaded in this Excel.
        /// </summary>
        private bool IsReportingAddInLoaded() {
            if (!isReportingAddInLoaded.HasValue) {
                // The assembly name is looked up once and cached, so an assembly loaded later is
                // not noticed.
                isReportingAddInLoaded = AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "CrossfireDesigner");
            }

            return isReportingAddInLoaded.Value;
        }

        /// <summary>
        /// Returns the planning sheet of a worksheet that is marked as one, creating it from the
        /// worksheet's stored data when the add-in does not hold it yet; null for other worksheets.
        /// </summary>
        private AdaptiveSheet RetrieveExistingAdaptiveSheet(Excel.Worksheet worksheet) {
            string key = readAdaptiveSheetGUID(worksheet);
            // A worksheet without the key property is not a planning sheet.
            if (string.IsNullOrEmpty(key)) {
                return null;
            }

            AdaptiveSheet sheet = WorksheetController.GetAdaptiveSheet(key);
            if (sheet == null) {
                // The first lookup of a marked worksheet builds its object from the stored data
                // and registers it under the key, so later lookups return that same object.
                sheet = AdaptiveSheet.CreateAdaptiveSheet(this, worksheet);
                WorksheetController.AddAdaptiveSheet(sheet, key);
            }

            return sheet;
        }

        /// <summary>
        /// Marks a worksheet as a planning sheet and makes it the active one.
        /// </summary>
        private AdaptiveSheet CreateAdaptiveSheet(Excel.Worksheet worksheet) {
            if (worksheet == null) {
                return null;
            }

            // A new key is stored on the worksheet together with the planning mark, which
            // RetrieveExistingAdaptiveSheet recognizes later.
            string key = WorkSheetController.MakeAdaptiveSheetKey();
            InternalSetter(worksheet, AdaptiveSheetKeyProperty, key);
            InternalSetter(worksheet, AdaptiveSheet.AdaptivePlanningCustomProperty, AdaptivePlanningCustomPropertyValue);
            AdaptiveSheet sheet = AdaptiveSheet.CreateAdaptiveSheet(this, worksheet);
            WorksheetController.AddAdaptiveSheet(sheet, key);
            // The new sheet starts from the session's choices, falling back to the model's current
            // instance, default version and root level.
            sheet.InstanceCode = selectedInstance?.GetInstanceCode() ?? PlanningModel.CurrentInstance?.GetInstanceCode();
            sheet.theSelectedVersion = theSelectedVersion ?? PlanningModel.DefaultVersion?.Name;
            sheet.theSelectedLevel = selectedLevel ?? PlanningModel.RootLevel?.Name;
            sheet.SelectedLevelId = selectedLevelId ?? PlanningModel.RootLevel?.Id;
            activeSheet = sheet;
            return sheet;
        }

        #endregion
    }
}
