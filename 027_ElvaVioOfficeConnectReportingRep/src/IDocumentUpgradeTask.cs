using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;

namespace ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager
{
    /// <summary>
    /// A version and revision based upgrade task that makes structural changes to the report
    /// definitions of a document.
    /// </summary>
    public interface IDocumentUpgradeTask : IUpgradeTaskVersion
    {
        /// <summary>
        /// The revision of <see cref="IUpgradeTaskVersion.AppliesToVersion"/> the task applies to;
        /// null when it applies to every revision of that version.
        /// </summary>
        int? AppliesToRevision { get; }

        /// <summary>
        /// Applies the task to the given document.
        /// </summary>
        /// <param name="upgradeDocument">The document to be updated.</param>
        /// <param name="dataSession">The data session used for resources that were loaded from a data instance.</param>
        /// <returns>Diagnostic information about what was changed in the document.</returns>
        IEnumerable<UpgradeResult> Update(IUpgradeDocument upgradeDocument, DataSession dataSession);
    }
}
