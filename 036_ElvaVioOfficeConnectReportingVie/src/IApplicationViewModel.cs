/*
 * Declares the application-level contract for the reporting add-in. It exposes the session, the
 * spreadsheet clients, report services, helpers and settings as read-only properties. Its methods
 * drive the task pane, message lists, group management and save hooks for one workbook at a time.
 * Each call names its workbook through an IWorkbookClient or a workbook Identity. The interface
 * holds no state; implementations decide all behaviour.
 */
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ICopyMoveSheetService = ElvaVio.OfficeConnect.Reporting.Services.ICopyMoveSheetService;
using IReportHierarchyService = ElvaVio.OfficeConnect.Reporting.Services.IReportHierarchyService;
using ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public interface IApplicationViewModel
    {
        ApplicationSession ApplicationSession { get; }

        ISpreadsheetApplicationClient ApplicationClient { get; }

        ICoordinateActionsClient CoordinateActionsClient { get; }

        ProductFeatures SupportedFeatures { get; }

        ICopyMoveSheetService CopyMoveSheetService { get; }

        IReportHierarchyService ReportHierarchyService { get; }

        IExploreViewModel ExploreViewModel { get; }

        ISetValuesHelper SetValuesHelper { get; }

        ISetValuesInfoProvider SetValuesInfoProvider { get; }
        
        IReportHighlightViewModel ReportHighlightViewModel { get; }

        IApplicationDataStorage ApplicationDataStorage { get; }

        ITaskPaneContainerClient<TaskPaneViewModel> ElementsTaskPaneContainerClient { get; }

        IApplyReportPartContentAsync<ReportLabel> ApplyReportLabelOperation { get; }

        IRefreshRunner RefreshRunner { get; }

        void AddTaskPane(IWorkbookClient workbookClient);

        void ReloadSelectionDefinition();

        void SetTaskPaneVisibility(bool show);

        /// <summary>
        /// Both close calls take a workbook Identity rather than a client, so a caller needs only
        /// the identity to use them.
        /// </summary>
        void CloseMessageList(Identity workbookIdentity);

        void CloseManageGroups(Identity workbookIdentity);

        /// <summary>
        /// The query takes only the workbook, while UpdateReportGroups below also takes the
        /// worksheets to act on.
        /// </summary>
        bool CanUpdateReportGroups(IWorkbookClient workbookClient);

        void ShowMessages(IEnumerable<ResultMessage> messages, IWorkbookClient workbookClient);

        void UpdateReportGroups(IWorkbookClient workbookClient, IEnumerable<IWorksheetClient> worksheets);

        /// <summary>
        /// The before-save and after-save hooks form a pair and take the same workbook client.
        /// </summary>
        void OnWorkbookBeforeSave(IWorkbookClient workbookClient);

        void OnWorkbookAfterSave(IWorkbookClient workbookClient);

        bool IsWorkbookMissingDocument(IWorkbookClient workbookClient);

        bool IsRetrievingDetails(IWorkbookClient workbookClient);

        /// <summary>
        /// Takes a value of the same ProductFeatures type that SupportedFeatures returns.
        /// </summary>
        bool AreFeaturesSupported(ProductFeatures features);
        
        bool CanCloseWorkbook(IWorkbookClient workbookClient);

        IShowDetailService ShowDetailService { get; }
        
        ICoordinatePivotService CoordinatePivotService { get; }
        
        IApplicationSettings ApplicationSettings { get; }
    }
}
