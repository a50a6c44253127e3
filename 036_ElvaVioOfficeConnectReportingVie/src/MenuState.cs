using System;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The enabled and visible states of the ribbon and context menu commands. Every state is read
    /// from the session, the active workbook and sheet and the running operations at the moment it
    /// is asked for, so an invalidated control always shows the current state.
    /// </summary>
    public class MenuState
    {
        /// <summary>
        /// The identity of the coordinate action that retrieves the details of a cell.
        /// </summary>
        public static readonly Identity ShowDetailsActionId = new StringIdentity("ShowDetails");

        /// <summary>
        /// The setting that turns the debug group of the ribbon on.
        /// </summary>
        private const string EnableDebugFeaturesSettingName = "EnableDebugFeatures";

        private readonly IApplicationViewModel applicationViewModel;
        private readonly ILogOnViewModel logOnViewModel;

        public MenuState(IApplicationViewModel applicationViewModel, ILogOnViewModel logOnViewModel)
        {
            this.applicationViewModel = Throw.IfNull(applicationViewModel, nameof(applicationViewModel));
            this.logOnViewModel = Throw.IfNull(logOnViewModel, nameof(logOnViewModel));
        }

        /// <summary>Gets a value indicating whether the user is logged in.</summary>
        public bool IsLoggedIn => this.logOnViewModel.IsLoggedIn;

        /// <summary>Gets a value indicating whether the log on (or log off) button can be used.</summary>
        public bool CanLogOn => this.logOnViewModel.IsEnabled && !this.IsBusy;

        /// <summary>Gets a value indicating whether the active workbook holds a report.</summary>
        public bool IsReportingWorkbook => this.ActiveWorkbook?.IsReportingWorkbook ?? false;

        /// <summary>Gets a value indicating whether the active worksheet is a report.</summary>
        public bool IsActiveWorksheetReporting => this.ActiveWorksheet?.IsReportingSheet ?? false;

        /// <summary>Gets a value indicating whether the active worksheet is a planning sheet.</summary>
        public bool IsActiveWorksheetPlanning => this.ActiveWorksheet?.SheetType == SheetType.Planning;

        /// <summary>Gets a value indicating whether the elements of the active workbook's data instance are loaded.</summary>
        public bool AreElementsAvailable
        {
            get
            {
                DataSession dataSession = this.ActiveDataSession;
                return dataSession != null && dataSession.IsValid && !dataSession.IsGettingElements
                       && dataSession.GetElements(GetElementsOption.ElementsFromCache) != null;
            }
        }

        /// <summary>Gets a value indicating whether the elements can be loaded again.</summary>
        public bool CanUpdateElements
        {
            get
            {
                DataSession dataSession = this.ActiveDataSession;
                return dataSession != null && dataSession.IsValid && !dataSession.IsGettingElements && !this.IsBusy;
            }
        }

        /// <summary>Gets a value indicating whether the report document of the active workbook can be read.</summary>
        public bool CanReadReportingDocument =>
            this.IsLoggedIn && this.IsReportingWorkbook && !this.applicationViewModel.IsWorkbookMissingDocument(this.ActiveWorkbook);

        /// <summary>Gets a value indicating whether the active workbook can be changed at all.</summary>
        public bool CanEditDocument => this.IsLoggedIn && this.ActiveWorkbook != null && this.ActiveWorkbook.IsEditable && !this.IsBusy;

        /// <summary>Gets a value indicating whether the report document of the active workbook can be changed.</summary>
        public bool CanEditReportingDocument => this.CanEditDocument && this.CanReadReportingDocument && !this.IsSetValuesEnabledOnActiveSheet;

        /// <summary>Gets a value indicating whether the active report sheet can be changed.</summary>
        public bool CanEditActiveReportingSheet => this.CanEditReportingDocument && this.IsActiveWorksheetReporting;

        /// <summary>Gets a value indicating whether rows, columns and sheets of the report can be added or removed.</summary>
        public bool CanEditWorkbookStructure =>
            this.CanEditActiveReportingSheet && !this.ActiveWorkbook.IsStructureProtected && this.AreElementsAvailable;

        /// <summary>Gets a value indicating whether the active sheet can be refreshed.</summary>
        public bool CanRefreshActiveSheet => this.CanRefresh && this.applicationViewModel.RefreshRunner.CanRefreshActiveSheet(this.ActiveWorkbook);

        /// <summary>Gets a value indicating whether the selected range can be refreshed.</summary>
        public bool CanRefreshSelectedRange => this.CanRefresh && this.applicationViewModel.RefreshRunner.CanRefreshSelectedRange(this.ActiveWorkbook);

        /// <summary>Gets a value indicating whether the selected sheets can be refreshed.</summary>
        public bool CanRefreshSelectedSheets => this.CanRefresh && this.applicationViewModel.RefreshRunner.CanRefreshSelectedSheets(this.ActiveWorkbook);

        /// <summary>Gets a value indicating whether every report sheet of the workbook can be refreshed.</summary>
        public bool CanRefreshWorkbook =>
            this.CanRefresh && this.applicationViewModel.RefreshRunner.CanRefreshSheets(this.ActiveWorkbook, this.ActiveWorkbook.WorksheetClients.Where(s => s.IsReportingSheet));

        /// <summary>Gets a value indicating whether report labels can be applied to the selection.</summary>
        public bool CanApplyLabels => this.CanEditActiveReportingSheet && this.applicationViewModel.AreFeaturesSupported(ProductFeatures.ReportLabels);

        /// <summary>Gets a value indicating whether the properties of the selection can be changed.</summary>
        public bool CanApplySelectionProperties => this.CanEditActiveReportingSheet;

        /// <summary>Gets a value indicating whether the data of the report can be cleared.</summary>
        public bool CanClearData => this.IsLoggedIn && this.CanReadReportingDocument && this.ActiveWorkbook.IsEditable && !this.IsBusy;

        /// <summary>Gets a value indicating whether the elements task pane can be shown or hidden.</summary>
        public bool CanChangeTaskPaneVisibility
        {
            get
            {
                IWorkbookClient workbookClient = this.ActiveWorkbook;
                if (!this.IsLoggedIn || workbookClient == null || !this.applicationViewModel.ElementsTaskPaneContainerClient.Exists(workbookClient.Identity))
                {
                    return false;
                }

                TaskPaneViewModel viewModel = this.applicationViewModel.ElementsTaskPaneContainerClient.GetViewModel(workbookClient.Identity);
                SheetType sheetType = this.ActiveWorksheet?.SheetType ?? SheetType.None;
                return viewModel != null && viewModel.CanChangeVisibility(sheetType, SharedSessionData.Instance.ActiveTaskPane);
            }
        }

        /// <summary>Gets a value indicating whether the elements task pane of the active workbook is shown.</summary>
        public bool IsElementsTaskPaneVisible
        {
            get
            {
                IWorkbookClient workbookClient = this.ActiveWorkbook;
                return workbookClient != null
                       && this.applicationViewModel.ElementsTaskPaneContainerClient.Exists(workbookClient.Identity)
                       && this.applicationViewModel.ElementsTaskPaneContainerClient.IsVisible(workbookClient.Identity);
            }
        }

        /// <summary>Gets a value indicating whether the selected cell can be explored.</summary>
        public bool CanExploreSelection =>
            this.CanReadReportingDocument && this.IsActiveWorksheetReporting && this.AreElementsAvailable && !this.IsBusy
            && !this.IsSetValuesEnabledOnActiveSheet;

        /// <summary>Gets a value indicating whether the selected coordinate can be viewed by another element type.</summary>
        public bool CanPivotCoordinate =>
            this.CanEditActiveReportingSheet && this.AreElementsAvailable && this.applicationViewModel.CoordinatePivotService.CanPivotCoordinate();

        /// <summary>Gets a value indicating whether the details of the selected cell can be retrieved.</summary>
        public bool CanShowDetails =>
            this.CanReadReportingDocument && this.IsActiveWorksheetReporting && !this.IsBusy && this.applicationViewModel.ShowDetailService.CanShowDetails();

        /// <summary>Gets a value indicating whether the show details command of the cell menu is enabled.</summary>
        public bool IsShowDetailsEnabled => this.CanShowDetails;

        /// <summary>Gets a value indicating whether values can be set (planned) on the active sheet.</summary>
        public bool CanSetValues =>
            this.CanReadReportingDocument && this.IsActiveWorksheetReporting && !this.IsBusy && this.applicationViewModel.SetValuesHelper.CanSetValues();

        /// <summary>Gets a value indicating whether setting values is switched on for the active sheet.</summary>
        public bool IsSetValuesEnabledOnActiveSheet
        {
            get
            {
                IWorkbookClient workbookClient = this.ActiveWorkbook;
                IWorksheetClient worksheetClient = this.ActiveWorksheet;
                return workbookClient != null && worksheetClient != null && worksheetClient.IsReportingSheet
                       && this.applicationViewModel.SetValuesInfoProvider.IsSetValuesEnabled(workbookClient.Identity, worksheetClient.GetSheetId());
            }
        }

        /// <summary>Gets a value indicating whether the active sheet holds values that are set but not yet submitted.</summary>
        public bool ActiveSheetHasPendingChanges
        {
            get
            {
                IWorkbookClient workbookClient = this.ActiveWorkbook;
                IWorksheetClient worksheetClient = this.ActiveWorksheet;
                return this.IsSetValuesEnabledOnActiveSheet && !this.IsBusy
                       && this.applicationViewModel.SetValuesInfoProvider.HasPendingChanges(workbookClient.Identity, worksheetClient.GetSheetId());
            }
        }

        /// <summary>Gets a value indicating whether filters can be applied to the active sheet.</summary>
        public bool CanApplyToActiveSheet => this.CanEditActiveReportingSheet && this.AreElementsAvailable;

        /// <summary>Gets a value indicating whether repeating reports can be made from the active sheet.</summary>
        public bool CanCreateRepeatingReports => this.CanEditActiveReportingSheet && this.AreElementsAvailable && !this.ActiveWorkbook.IsStructureProtected;

        /// <summary>Gets a value indicating whether the report groups of the workbook can be updated.</summary>
        public bool CanUpdateGroups =>
            this.CanEditReportingDocument && this.AreElementsAvailable && this.applicationViewModel.CanUpdateReportGroups(this.ActiveWorkbook);

        /// <summary>Gets a value indicating whether elements of the task pane can be applied to the selection.</summary>
        public bool CanApplyElements =>
            this.CanEditDocument && this.AreElementsAvailable && !this.IsSetValuesEnabledOnActiveSheet
            && SharedSessionData.Instance.ActiveTaskPane != TaskPaneType.Filters;

        /// <summary>Gets a value indicating whether the debug commands are shown.</summary>
        public bool EnableDebugFeatures =>
            this.applicationViewModel.ApplicationClient.SettingsProvider?.GetValue(EnableDebugFeaturesSettingName, false) ?? false;

        private bool CanRefresh => this.IsLoggedIn && this.CanReadReportingDocument && this.AreElementsAvailable && !this.IsBusy;

        private bool IsBusy
        {
            get
            {
                IWorkbookClient workbookClient = this.ActiveWorkbook;
                return this.applicationViewModel.ApplicationClient.IsBusy
                       || (workbookClient != null
                           && (this.applicationViewModel.RefreshRunner.IsRefreshInProgress(workbookClient)
                               || this.applicationViewModel.IsRetrievingDetails(workbookClient)));
            }
        }

        private IWorkbookClient ActiveWorkbook =>
            this.applicationViewModel.ApplicationClient.HasActiveWorkbook ? this.applicationViewModel.ApplicationClient.GetActiveWorkbookClient() : null;

        private IWorksheetClient ActiveWorksheet => this.ActiveWorkbook?.GetActiveWorksheetClient();

        private DataSession ActiveDataSession
        {
            get
            {
                IWorkbookClient workbookClient = this.ActiveWorkbook;
                return this.IsLoggedIn && workbookClient != null ? this.applicationViewModel.ApplicationSession.GetDataSession(workbookClient.Identity) : null;
            }
        }
    }
}
