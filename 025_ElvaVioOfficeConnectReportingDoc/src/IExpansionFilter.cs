using System.Collections.Generic;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    ///  Represents a collection of Filters that can be easily applied to a set of Element Identities
    ///  Note that you cannot get back the actual filters that were added to this filter.
    /// </summary>
    public interface IExpansionFilter
    {
        /// <summary>
        /// Returns whether the given combination of identities passes every filter added.
        /// </summary>
        bool ShouldInclude(IEnumerable<ReportElementIdentity> elementIdentities);

        IEnumerable<IEnumerable<ReportElementIdentity>> GetFilteredExpansionResult(
            IEnumerable<IEnumerable<ReportElementIdentity>> primaryElementSets,
            IEnumerable<ReportElementIdentity> carryOverElements);

        /// <summary>
        /// Sets the sheet and root part before filtering is applied.
        /// </summary>
        void SetContext(Sheet sheet, ReportPart root);
    }
}
