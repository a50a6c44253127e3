using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Async form of the element info lookups. IElementInfoHelper inherits it, so its implementers
    /// supply both sync and async methods. One overload takes criteria, the other explicit
    /// identities; an empty identity list returns all elements. A null groupElement means all
    /// elements. "All" roots are added only when includeAllElements is set and there are zero or
    /// several. An empty result is documented as an empty list, not null.
    /// </summary>
    public interface IElementInfoHelperAsync
    {
        /// <summary>
        /// Gets a list of elements from the cache, or adds the elements to the cache and get the list of element information.
        /// </summary>
        /// <param name="criteria">The criteria to use.</param>
        /// <param name="includeUnknownElements">TRUE to include unknown elements (no id) in the results list.</param>
        /// <param name="groupElement">The group element to use, or NULL to use all elements.</param>
        /// <param name="includeAllElements">if set to <c>true</c> it will include "All" roots if it contains zero or more than one.</param>
        /// <param name="shouldShowContraIndicator">Should show contra indicator if included.</param>
        /// <returns>
        /// The list of element info, or an empty list if no elements are found.
        /// </returns>
        Task<IEnumerable<ElementInfo>> GetReportElementsInfoAsync(ReportCriteria criteria, bool includeUnknownElements, ReportElementIdentity groupElement, bool includeAllElements, bool shouldShowContraIndicator);

        /// <summary>
        /// Gets a list of elements from the cache, or adds the elements to the cache and get the list of element information.
        /// </summary>
        /// <param name="elementIdentities">The element identities to filter the element info by, or an empty list to return all.</param>
        /// <param name="includeUnknownElements">TRUE to include unknown elements (no id) in the results list.</param>
        /// <param name="groupElement">The group element to use, or NULL to use all elements.</param>
        /// <param name="includeAllElements">if set to <c>true</c> it will include "All" roots if it contains zero or more than one.</param>
        /// <param name="shouldShowContraIndicator">Should show contra indicator if included.</param>
        /// <returns>
        /// The list of element info, or an empty list if no elements are found.
        /// </returns>
        Task<IEnumerable<ElementInfo>> GetReportElementsInfoAsync(IEnumerable<ReportElementIdentity> elementIdentities, bool includeUnknownElements, ReportElementIdentity groupElement, bool includeAllElements, bool shouldShowContraIndicator);
    }
}
