using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Manages report criteria
    /// </summary>
    public interface IReportCriteriaService
    {
        /// <summary>
        /// Returns whether the publish criteria is currently enabled.
        /// E.g., the book was previously published by another user.
        /// </summary>
        Task<bool> IsCriteriaEnabled();

        /// <summary>
        /// Gets the current criteria set.
        /// </summary>
        Task<DocumentModel.ReportCriteria> GetCriteria();

        /// <summary>
        /// Enables elements for editing.
        /// </summary>
        Task EnableElements(IEnumerable<ReportElementIdentity> elements, bool enabled, bool enableUnknownElements);

        /// <summary>
        /// Saves the added and removed lists to the backend.
        /// </summary>
        Task AddRemoveElements(IEnumerable<ReportElementIdentity> addElements, IEnumerable<ReportElementIdentity> removeElements);

        /// <summary>
        /// Completely overwrite the current added criteria.
        /// </summary>
        Task SetAddedElements(IEnumerable<ReportElementIdentity> newElements);

        /// <summary>
        /// Enable or disable criteria as a whole
        /// </summary>
        Task SetCriteriaEnabled(bool enabled);
    }
}
