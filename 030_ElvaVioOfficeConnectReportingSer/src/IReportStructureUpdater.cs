using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using IExpansionFilter = ElvaVio.OfficeConnect.Reporting.DocumentModel.IExpansionFilter;
using SheetScope = ElvaVio.OfficeConnect.Reporting.DocumentModel.SheetScope;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Provides services for updating the report structure, based on the hierarchies and offsets available.
    /// </summary>
    public interface IReportStructureUpdater
    {
        /// <summary>
        /// Updates the structure defined by a report scope.
        /// </summary>
        /// <param name="scope">Scope for local information about the report definitions.</param>
        /// <param name="hierarchyScope">Scope for current information about hierarchies.</param>
        /// <param name="expansionFilter">Filter for hierarchy expansion, if any.</param>
        /// <param name="cancellationToken">Cancellation token, for cancelling the operation.</param>
        /// <returns>Report structure update result.</returns>
        /// <remarks>
        /// If the update operation is the result of a hierarchy action, the result of the hierarchy action should be passed in via the expansionFilter
        /// in order to make sure that only parts relevant for the current action are updated. If the current action only affects parts expanded by
        /// hierarchies and does not alter actual report definitions, this is of lesser importance and the expansionFilter may be omitted.
        /// </remarks>
        Task<IReportStructureUpdateResult> UpdateStructure(ReportScope scope, ReportHierarchyScope hierarchyScope, IExpansionFilter expansionFilter, CancellationToken cancellationToken);

        /// <summary>
        /// Creates a hierarchy scope object from a sheet scope, retrieving the most up to date information about the hierarchy from the server.
        /// </summary>
        /// <param name="scope">Sheet scope to use as basis for acquiring hierarchy scope.</param>
        /// <returns>Report hierarchy scope for the provided sheet.</returns>
        /// <remarks>
        /// This method contacts the server and retrieves the information about what the current hierarchy state is. This hierarchy scope will then need
        /// to be passed into the UpdateStructure method in order to use the information. This should not be used in normal refresh situations.
        /// </remarks>
        ReportHierarchyScope GetRefreshHierarchyScope(SheetScope scope);
    }
}
