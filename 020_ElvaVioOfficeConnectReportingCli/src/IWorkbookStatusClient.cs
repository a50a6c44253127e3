using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Keeps the add-in's workbook controls, document options and filter status in step with the
    /// sheet state. Several members need the target sheet to be active before they are called.
    /// </summary>
    public interface IWorkbookStatusClient
    {
        /// <summary>
        /// Updates Document Options and Filter status for the currently active worksheet.
        /// </summary>
        Task UpdateActiveSheetStatus();

        /// <summary>
        /// Updates Document Options and Filter status for the given worksheet.
        /// </summary>
        /// <remarks>
        /// Requires that the given sheet be active.
        /// </remarks>
        Task UpdateActiveSheetStatus(Sheet sheet);

        /// <summary>
        /// Updates preparers and reviewers controls.
        /// </summary>
        void UpdateSheetReviewInfo();

        /// <summary>
        /// Update remaining workbook controls tied to user preferences.
        /// If too many controls are updated (i.e. workbook is reloaded), then all controls will be updated instead of a subset.
        /// </summary>
        Task UpdateUserOptionsAsync(bool reportingIntersectionsChanged);

        /// <summary>
        /// Updates all workbook controls.
        /// </summary>
        Task UpdateAllOptionsAsync();

        /// <summary>
        /// Locks the data instance selection for the workbook with the given identity.
        /// </summary>
        Task LockDataInstanceSelection(Identity workbookIdentity);

        /// <summary>
        /// Updates the document and filter status for the specific sheet.
        /// </summary>
        /// <remarks>
        /// Sheet must already be active.
        /// </remarks>
        Task SetSheetState(Sheet sheet, bool reloadFilters);

        /// <summary>
        /// Reloads the filter values for the currently active sheet.
        /// </summary>
        Task ReloadSheetFilters();

        /// <summary>
        /// When the ReportingIntersections are getting updated for the report, first make sure the 
        /// workbook filter options are disabled else it getting updated ReportingIntersections 
        /// conflicts with UI triggering
        /// </summary>
        /// <param name="enabled"></param>
        void UpdateWorkbookFiltersEnabled(bool enabled);
    }
}
