/*
 * Declares a filter for report expansion: a sheet and root ReportPart are supplied as context,
 * expanded sets of element identities are filtered together with carry-over elements, and a single
 * identity set can be tested for inclusion.
 */
using System.Collections.Generic;

using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public interface IExpansionFilter
    {
        void SetContext(Sheet sheet, ReportPart root);

        IEnumerable<IEnumerable<ReportElementIdentity>> GetFilteredExpansionResult(
            IEnumerable<IEnumerable<ReportElementIdentity>> primaryElementSets, 
            IEnumerable<ReportElementIdentity> carryOverElements);

        bool ShouldInclude(IEnumerable<ReportElementIdentity> elementIdentities);
    }
}
