using System.Collections.Generic;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;

namespace ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager
{
    /// <summary>
    /// A version based upgrade task that changes the workbook (the container) that holds a document.
    /// </summary>
    public interface IDocumentContainerUpgradeTask : IUpgradeTaskVersion
    {
        /// <summary>
        /// Applies the task to the given workbook and the document it holds.
        /// </summary>
        /// <param name="workbookClient">The workbook that holds the document.</param>
        /// <param name="document">The document held by the workbook.</param>
        /// <returns>Diagnostic information about what was changed.</returns>
        IEnumerable<UpgradeResult> Update(IWorkbookClient workbookClient, Document document);
    }
}
