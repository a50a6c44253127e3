using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade
{
    /// <summary>
    /// Upgrades loaded documents, and the workbooks that hold them, to the latest version.
    /// </summary>
    public interface IDocumentUpgrader
    {
        /// <summary>
        /// Upgrades the report definitions of a document.
        /// </summary>
        /// <param name="dataSession">The data session of the workbook.</param>
        /// <param name="upgradeDocument">The document to upgrade.</param>
        /// <returns>The outcome; null when the document holds no report definition.</returns>
        DocumentUpgradeResult UpgradeDocument(DataSession dataSession, IUpgradeDocument upgradeDocument);

        /// <summary>
        /// Upgrades the workbook that holds a document.
        /// </summary>
        /// <param name="workbookClient">The workbook.</param>
        /// <param name="document">The document it holds.</param>
        /// <returns>The outcome.</returns>
        DocumentUpgradeResult UpgradeDocumentContainer(IWorkbookClient workbookClient, Document document);

        /// <summary>
        /// Upgrades the report definitions of a document for a data instance.
        /// </summary>
        /// <param name="dataInstance">The data instance of the workbook.</param>
        /// <param name="upgradeDocument">The document to upgrade.</param>
        /// <returns>The outcome; null when the document holds no report definition.</returns>
        Task<DocumentUpgradeResult> UpgradeDocumentAsync(DataInstance dataInstance, IUpgradeDocument upgradeDocument);

        /// <summary>
        /// Upgrades the workbook that holds a document.
        /// </summary>
        /// <param name="workbookClient">The workbook.</param>
        /// <param name="document">The document it holds.</param>
        /// <returns>The outcome.</returns>
        Task<DocumentUpgradeResult> UpgradeDocumentContainerAsync(IWorkbookClientAsync workbookClient, Document document);
    }
}
