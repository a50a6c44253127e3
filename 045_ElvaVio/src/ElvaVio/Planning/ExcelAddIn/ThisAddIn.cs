using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Connection;
using ElvaVio.Common;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.OfficeConnect.Planning.Windows;
using ElvaVio.OfficeConnect.Windows;
using Microsoft.Web.WebView2.Core.Raw;

using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.CSharp.RuntimeBinder;
using ElvaVio.OfficeConnect.Clients.Windows;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.Planning.ExcelAddIn.AccountSplit;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.ViewModels;
using static ElvaVio.OfficeConnect.Planning.Sheets.Change;
using ElvaVio.Planning.Client;
using Version = ElvaVio.Planning.Client.Version;
using REG = Microsoft.Win32;

using ElvaVio.Planning.ExcelAddIn.Properties;

namespace ElvaVio.Planning.ExcelAddIn {
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase, IUpdateClient, ISessionInformation, IConnectionInfoProvider, IPlanningSheetController, IPlanningViewProvider {
        private const string AdaptivePlanningCustomPropertyValue = "1";
        private const int ExcelApplicationWindowId = 300;
        private ExcelVersion excelVersion;
        private bool? isReportingAddInLoaded;
        private bool userHasLoggedInDuringExcelSession = false;

        public Ribbon m_ribbon { get; private set; }
        internal TaskPaneManager TaskPaneManager { get; private set; }

        private SharedSettingsClient sharedSettingsClient = new SharedSettingsClient();
        private IConnectionInfoClient connectionInfoClient;

        private TaskPaneVisibilityHelper taskPaneVisibilityHelper;

        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;
        internal Microsoft.Office.Tools.SmartTagCollection VstoSmartTags;

        [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
        internal Excel.Application Application;

        public bool DimensionDialogShown => dimensionDialogShown;

        public int? SelectedDimensionValueId => selectedDimensionValueId;
#pragma warning disable SA1401
        private SubclassEditWindow editWindow = null;
        private bool dimensionDialogShown = false;

        /// <summary>
        /// Id of the dimension value selected in the Dimension Dialog
        /// </summary>
        private int? selectedDimensionValueId = null;

        /// <summary>
        /// The selectedInstance is stored on createSheet action to be used in online mode
        /// </summary>
        private ElvaVio.Common.Instance selectedInstance;

        /// <summary>
        /// mapping from adaptive time period ids to corresponding excel column values
        /// </summary>
        private Dictionary<int, int> mapTStoColumns;


        /// <summary>
        /// mapping from column values to their corresponding adaptive time period ids
        /// </summary>
        private Dictionary<int, int> mapColumnsToTS;

        /// <summary>
        /// Contains the target URL that is used for the Online Mode.
        /// </summary>
        private Uri planningAPIUrl;

        /// <summary>
        /// Property that returns the current excel worksheet sheet controller
        /// </summary>
        public WorkSheetController WorksheetController { get; private set; }

        public Excel.Worksheet ActiveWorksheet {
            get {
                return activeSheet?.m_Sheet ?? (Application.ActiveSheet as Excel.Worksheet);
            }
        }

        public static string InternalGetter(Excel.Worksheet sheet, string key) {
            return sheet == null ? null : CustomProperties.ExcelCustProp_Get(sheet, key);
        }

        public static void InternalSetter(Excel.Worksheet sheet, string key, string value) {
            if (sheet == null) {
                return;
            }

            CustomProperties.bExcelCustProp_Replace(sheet, key, value);
        }

        public static void InternalDeleter(Excel.Worksheet sheet, string key) {
            if (sheet == null) {
                return;
            }

            CustomProperties.ExcelCustProp_DeleteByKey(sheet, key);
        }

        public static string getAdaptiveReportingCustomPropertyValue(Excel.Worksheet sheet) {
            return sheet == null ? null : InternalGetter(sheet, "AdaptiveReportingSheetKey");
        }

        public static string getAdaptivePlanningCustomPropertyValue(Excel.Worksheet sheet) {
            return sheet == null ? null : InternalGetter(sheet, "AdaptivePlanningSheet");
        }

        public static bool boolGetterTemplate(Excel.Worksheet sheet, string defaultValue, ref string internalProp, RibbonViewModel.ATTRIBUTE_KEYS key) {
            if (sheet == null) {
                throw new ArgumentNullException("sheet");
            }
            if (String.IsNullOrEmpty(internalProp)) {
                String propertyFromSheet = InternalGetter(sheet, key.ToString());
                if (String.IsNullOrEmpty(propertyFromSheet)) {
                    // If this is a new sheet the internal property will be initialized to null
                    // else it is still the default value as it was initialized from the 
                    // addin startup
                    internalProp = defaultValue;
                    // Set this default value in the sheet.
                    InternalSetter(sheet, key.ToString(), defaultValue);
                } else {
                    internalProp = propertyFromSheet;
                }
            }

            return internalProp == AdaptivePlanningCustomPropertyValue;
        }

        public static void boolSetterTemplate(Excel.Worksheet sheet, bool value, ref string internalProp, RibbonViewModel.ATTRIBUTE_KEYS key) {
            if (sheet == null) {
                throw new ArgumentNullException("sheet");
            }

            string newValue = value ? "1" : "0";
            if (newValue != internalProp) {
                InternalSetter(sheet, key.ToString(), newValue);
                internalProp = newValue;
            }
        }

        public ElvaVio.Common.Instance Instance {
            get { return PlanningModel.CurrentInstance; }
        }

        public bool IsDacInstance {
            get { return PlanningModel?.CurrentInstance?.AreElementsSecured == true; }
        }

        public ElvaVio.Common.Instance SelectedInstance {
            get {
                if (activeSheet == null) {
                    return selectedInstance;
                } else {
                    return GetInstance(PlanningModel.Instances, activeSheet.InstanceCode);

                }

            }

            private set {
                if (activeSheet != null) {
                    activeSheet.InstanceCode = value?.GetInstanceCode();
                } else {
                    selectedInstance = value;
                }
            }
        }

        /// <summary>
        /// Get all adaptive sheets including the hidden ones
        /// </summary>
        private IEnumerable<ISheet> Sheets =>
            Application
                .Workbooks.OfType<Excel.Workbook>()
                .SelectMany(wb => wb.Sheets.OfType<Excel.Worksheet>())
                .Select(s => RetrieveExistingAdaptiveSheet(s))
                .Where(a => a != null)
                .Cast<ISheet>();

        public static string readAdaptiveSheetGUID(Excel.Worksheet ws) {
            return ws == null ? null : InternalGetter(ws, "AdaptiveSheet");
        }

        public AdaptiveSheet GetAdaptiveSheet(Excel.Worksheet ws) {
            string sAdaptiveSheetGuid = readAdaptiveSheetGUID(ws);
            AdaptiveSheet AS = null;
            if (!String.IsNullOrWhiteSpace(sAdaptiveSheetGuid)) {
                AS = WorksheetController.GetAdaptiveSheet(sAdaptiveSheetGuid);
            }
            return AS;
        }

        private PlanningModel PlanningModel { get; set; }

        public Dictionary<String, Level> levels {
            get { return this.PlanningModel.Levels; }
        }

        public ICredential Credential { get; private set; }

        public Uri PlanningAPIUrl => planningAPIUrl;

        private string _serverURL;

        public string serverURL {
            get {
                if (String.IsNullOrEmpty(_serverURL)) {
                    _serverURL = InternalGetter(ActiveWorksheet, RibbonViewModel.ATTRIBUTE_KEYS.SERVER.ToString());
                }
                return _serverURL;
            }
            set {
                if (_serverURL != value) {
                    _serverURL = value;
                    InternalSetter(ActiveWorksheet, RibbonViewModel.ATTRIBUTE_KEYS.SERVER.ToString(), value);
                }
            }
        }

        private Excel.Worksheet activatedSheet;
        private Excel.Workbook activatedWB;

        public AdaptiveSheet activeSheet { get; private set; }

        public string currency {
            get { return _currency; }
            set { _currency = value; }
        }

        private bool _editMode;
        public bool editMode {
            get { return _editMode; }
            set { _editMode = value; refreshUI(); }
        }

        /// <summary>
        /// Gets or sets the selected level
        /// </summary>
        public string SelectedLevel {
            get { return (activeSheet == null) ? selectedLevel : activeSheet.theSelectedLevel; }
            private set {
                if (this.activeSheet != null) {
                    this.activeSheet.theSelectedLevel = value;
                } else {
                    selectedLevel = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected level id
        /// </summary>
        public string SelectedLevelId {
            get { return (activeSheet == null) ? selectedLevelId : activeSheet.SelectedLevelId; }
            private set {
                if (this.activeSheet != null) {
                    this.activeSheet.SelectedLevelId = value;
                } else {
                    selectedLevelId = value;
                }
            }
        }

        private string selectedLevel;
        private string selectedLevelId;

        private string ViewByPlanLevel => PlanningModel?.RootLevel?.Levels?.FirstOrDefault(l => l.IsUncategorized)?.Name;

        private string ViewByPlanLevelId => PlanningModel?.RootLevel?.Levels?.FirstOrDefault(l => l.IsUncategorized)?.Id;

        public bool IsActiveTaskPaneVisisble => this.TaskPaneManager.CurrentTaskPane?.Visible ?? false;
        
        private bool IsTaskPaneVisible {
            get {
                return this.TaskPaneManager.CurrentTaskPaneViewModel?.IsVisible != false && ActiveWorksheet != null &&
                       !(IsReportingAddInLoaded() && GetCurrentSheetType() == OfficeConnect.Common.SheetType.Reporting);
            }
        }

        /// <summary>
        /// returns Version information for given version name, if Version name is not found returns null
        /// </summary>
        public Version getVersionByName(string versionName) {
            return PlanningModel.Versions?.GetValue(versionName);
        }

        /// <summary>
        /// returns version id for given Version name, if Version name is not found returns null
        /// </summary>
        public string getVersionIdByName(string versionName) {
            return getVersionByName(versionName)?.Id;
        }

        private Version GetActiveVersion(ISheet sheet) {
            var versionName = !string.IsNullOrEmpty(sheet?.theSelectedVersion) ? sheet.theSelectedVersion
                : !string.IsNullOrEmpty(theSelectedVersion) ? theSelectedVersion
                : this.PlanningModel.DefaultVersion?.Name;

            return getVersionByName(versionName);
        }

        public string GetSheetVersionId(ISheet sheet) => GetActiveVersion(sheet)?.Id.ToString(CultureInfo.InvariantCulture);

        public Version getActiveVersion() => GetActiveVersion(activeSheet);

        public string getActiveVersionId() => GetSheetVersionId(activeSheet);

        public SheetInfo ActiveSheetInfo => GetSheetInfo(activeSheet);

        public SheetContext Context => GetActiveSheetContext(activeSheet);

        public SheetInfo GetSheetInfo(ISheet sheet) {
            SheetInfo sheetInfo = null;
            if (sheet != null && !PlanningModel.Sheets.TryGetValue(sheet.theSelectedSheet, out sheetInfo)) {
                PlanningModel.Assumptions.TryGetValue(sheet.theSelectedAssumption, out sheetInfo);
            }

            return sheetInfo;
        }

        public string GetSheetId(ISheet sheet) => GetSheetInfo(sheet)?.sheetId.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// returns the active worksheet
        /// </summary>
        public string getActiveSheetId() => ActiveSheetInfo?.sheetId.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// returns the SheetType for active excel worksheet
        /// </summary>
        public APSheetType getActiveSheetType() {
            return GetSheetType(activeSheet);
        }

        /// <summary>
        /// returns SheetType for passed AdaptiveSheet object
        /// </summary>
        public APSheetType GetSheetType(AdaptiveSheet adaptiveSheet) {
            APSheetType sheetType = APSheetType.None;
            SheetInfo sheetInfo = null;

            if (adaptiveSheet != null) {
                PlanningModel.Sheets.TryGetValue(adaptiveSheet.theSelectedSheet, out sheetInfo);
                if (sheetInfo == null) {
                    if (PlanningModel.Assumptions.TryGetValue(adaptiveSheet.theSelectedAssumption, out sheetInfo)) {
                        sheetType = sheetInfo.type;
                    }
                } else {
                    sheetType = sheetInfo.type;
                }

                // If the adaptive sheet template was modified, the template type can't be determined
                // by selected sheet/assumption. In this case, use saved template type
                if (sheetType == APSheetType.None && adaptiveSheet.grid != null) {
                    sheetType = adaptiveSheet.grid.SheetType;
                }
            }
            return sheetType;
        }

        public PlanningViewInfo ActivePlanningViewInfo => new ExcelWindowInstance(this.Application.ActiveWindow);

        /// <summary>
        /// Gets the levelId associated to the input adaptive sheet
        /// </summary>
        public string GetLevelId(ISheet adaptiveSheet) {
            return adaptiveSheet?.LevelId;
        }

        private CommandBar GetCellContextMenu() {
            return this.Application.CommandBars["Cell"];
        }

        private CommandBar GetRowContextMenu() {
            return this.Application.CommandBars["Row"];
        }
        
        public void ExecuteWithoutEvents(Action action) {
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }
            var prevState = ExcelAddinUtilities.flipEventsOff();
            try {
                action.Invoke();
            } finally {
                ExcelAddinUtilities.flipEventsTo(prevState);
            }
        }
        
        public void ExecuteWithoutCalculate(Action action) {
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }
            Excel.XlCalculation prevState = ExcelAddinUtilities.flipCalcOff();
            try {
                action.Invoke();
            }
            finally {
                ExcelAddinUtilities.flipCalcTo(prevState);
            }
        }

        /// <summary>
        /// Enables/Disables context menu item for the input cell based on the selected CeLL
        /// </summary>
        private void EnableCellMenuItems(Excel.Range target, bool enable) {
            bool notesMenuEnabled = enable || CellNotesHelper.CanModifyNote(this.activeSheet, target);
            CommandBar cellMenu = GetCellContextMenu();
            CommandBarControls cellMenuControls = cellMenu.Controls;
            foreach (CommandBarControl control in cellMenuControls) {
                switch (control.Id) {
                    // Enable/Disable for Copy/Cut/Paste/Paste Special
                    case 295: /* Copy */
                    case 3181: /* Cut */
                    case 31402: /* Paste */
                    case 31435: /* Paste Special */
                        control.Enabled = enable;
                        break;
                    case 1592: /* Edit Note*/
                    case 2031: /* Delete Note*/
                    case 2056: /* Add Note*/
                        control.Enabled = notesMenuEnabled;
                        break;
                }
            }
        }
        
        /// <summary>
        /// Enables/Disables context menu items for input having the delete item
        /// </summary>
        private void EnableRowMenuItems(bool enable) {
            CommandBar rowMenu = GetRowContextMenu();
            CommandBarControls rowMenuControls = rowMenu.Controls;
            foreach (CommandBarControl control in rowMenuControls) {
                switch (control.Id) {
                    case 293: /* Delete */
                    case 3183: /* Copy */
                        control.Enabled = enable;
                        break;
                }
            }
        }

        /// <summary>
        /// Control Context menu items
        /// </summary>
        private void Application_SheetBeforeRightClick(object sheet, Excel.Range target, ref bool Cancel) {
            ExecuteWithUnhandledExceptionHandling(() => {
                // Don't proceed if Reporting sheet.
                if (GetCurrentSheetType() == OfficeConnect.Common.SheetType.Reporting) {
                    return;
                }

                // Enable menu item if:
                // 1. Don't have an adaptive grid OR
                // 2. Target range is not in adaptive grid AND Target range is not in assortment/merch top
                // Disable otherwise
                bool enable = this.activeSheet == null
                              || (!ExcelAddinUtilities.selectionInAdaptiveRange(this.Application, this.activeSheet.m_Sheet, target)
                                  && target.Row != 1);

                EnableCellMenuItems(target, enable);
                EnableRowMenuItems(enable);
            });
        }

        public void AddSplit() {
            if (!ActionAllowed()) {
                return;
            }

            if (!IsOnlineSessionOK()) {
                return;
            }

            using (var form = new SplitAddEditForm(DialogMode.Add)) {
                var result = form.ShowDialog(ApplicationMessageBox.DefaultOwner);
                if (result == DialogResult.OK) {
                    activeSheet.SplitController.AddSplitToSelectedRow(form.SplitName);
                }
            }
        }

        public void DeleteSplit() {
            if (!ActionAllowed()) {
                return;
            }

            if (!IsOnlineSessionOK()) {
                return;
            }

            var result = ApplicationMessageBox.Show(Strings.AccountSplitDeleteConfirmation, MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes) {
                activeSheet.SplitController.DeleteSplitAtSelectedRow();
            }
        }

        public void RenameSplit() {
            if (!ActionAllowed()) {
                return;
            }

            if (!IsOnlineSessionOK()) {
                return;
            }

            using (var form = new SplitAddEditForm(DialogMode.Rename)) {
                form.SplitName = activeSheet.SelectedRow.name;
                var result = form.ShowDialog(ApplicationMessageBox.DefaultOwner);
                if (result == DialogResult.OK) {
                    activeSheet.SplitController.RenameSplitAtSelectedRow(form.SplitName);
                }
            }
        }

        #region UIContextLogic helpers
        public UIContextLogic getUIContextLogicForTarget(Excel.Range Target) {
            return new UIContextLogic(this.activeSheet, this, Target);
        }

        public void OnPivotButtonClick() {
            if (activeSheet.CubeViewState == null) {
                return;
            }

            activeSheet.CubeViewState.SwapRowsAndColumns();
            doQuery(false, false, false);
        }

        public void OnResetToDefaultButtonClick() {
            CubeViewStateWrapper cubeViewState = activeSheet.CubeViewState;
            if (cubeViewState == null) {
                return;
            }

            cubeViewState.Clear();
            cubeViewState.ShouldResetToDefault = true;
            doQuery(false, false, false);
        }

        #endregion

        internal void ExploreCell() {
            if (!IsOnlineSessionOK()) {
                return;
            }

            Excel.Range Target = Application.Selection;
            var cellExplorerParams = new CellExplorerParams();

            var address = new CellAddress(Target.Row, Target.Column);
            CellExplorerHelper.InitializeCellExplorerParams(this, cellExplorerParams, activeSheet, address);
            string uri = AdaptiveClient.CellExplorerUrl(this.activeSheet.InstanceCode, this, cellExplorerParams);
            if (!string.IsNullOrEmpty(uri)) {
                System.Diagnostics.Process.Start(uri);
            }
        }

        internal bool ShouldRowDetailsBeEnabled() {
            if (!loggedIn() || getActiveSheetType() != APSheetType.PlanningGrid) {
                return false;
            }

            Excel.Range Target = Application.Selection;
            if (Target == null || Target.Count != 1) {
                return false;
            }

            AccountTreeNode row = this.activeSheet.xlRowToAcctRow(Target.Row);
            if (row == null) {
                return false;
            }

            if (row.HasChild || row.IsTotal) {
                return false;
            }

            if (activeSheet.ChangeList.HasChangesOfType(row.acctId, ChangeType.RenameSplit)
                || activeSheet.ChangeList.HasChangesOfType(row.acctId, ChangeType.DeleteSplit)) {
                return false;
            }

            return true;
        }

        internal void ShowRowDetails() {
            if (!IsOnlineSessionOK()) {
                return;
            }

            Excel.Range Target = Application.Selection;
            var row = this.activeSheet.xlRowToAcctRow(Target.Row);
            if (activeSheet.ChangeList.RowHasChanges(row.acctId)) {
                if (activeSheet.ChangeList.HasChangesOfType(row.acctId, ChangeType.RenameSplit)) {
                    return;
                }

                if (ApplicationMessageBox.Show(Strings.RowDetailsChangesWarning, MessageBoxButtons.YesNo) ==
                    DialogResult.Yes) {
                    DoSubmit();
                }
            }

            string acctId = row.acctId;
            string parentId = activeSheet.GetParentAccountId(row);
            if (string.IsNullOrEmpty(acctId)) {
                return;
            }

            int intacctId = ParsingHelper.Parse<int>(Regex.Match(acctId, @"\d+").Value);
            if (intacctId == 0 && !row.IsSplit) {
                return;
            }

            if (!string.IsNullOrEmpty(parentId)) {
                parentId = Regex.Match(parentId, @"\d+").Value;
            } else if (row.IsSplit) {
                return; // dont support rowdetails for any sub splits
            }

            int levelId = GetRowLevelId(row);
            if (levelId == 0) {
                return;
            }

            var rowdetails = new RowDetailsParameters() {
                AccountId = row.IsSplit ? ParsingHelper.Parse<int>(parentId) : intacctId,
                SplitId = row.IsSplit ? intacctId : 0,
                LevelId = levelId,
                VersionId = ParsingHelper.Parse<int>(activeSheet.VersionId),
            };

            var rowDetailsResult = AdaptiveClient.GetRowDetailsUri(this.activeSheet.InstanceCode, this, rowdetails);
            if (rowDetailsResult?.Success == true) {
                using (Process.Start(rowDetailsResult.Uri.AbsoluteUri)) {
                }
            } else {
                string message = rowDetailsResult?.Message;
                if (string.IsNullOrEmpty(message)) {
                    message = Strings.RowDetailsGenralErrorMessage;
                }
                ApplicationMessageBox.Show(message, MessageBoxButtons.OK);
            }
        }

        private int GetRowLevelId(AccountTreeNode row) {
            Level level = null;
            if (!string.IsNullOrEmpty(row.PlanName)) {
                level = activeSheet.GetLevelById(row.level.ToString(CultureInfo.InvariantCulture));
            }
            
            if (level == null) {
                level = activeSheet?.SelectedLevel;
            }

            return level?.Id.ParseAsInt() ?? 0;
        }


    }


}
