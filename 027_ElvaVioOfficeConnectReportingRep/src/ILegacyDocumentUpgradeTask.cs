using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;

namespace ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager
{
    /// <summary>
    /// A Version based Document Upgrade Task used to make structural changes to 
    /// the report definitions
    /// </summary>
    public interface ILegacyDocumentUpgradeTask : IUpgradeTaskVersion
    {
        /// <summary>
        /// Invokes the transform to be applied to the given document
        /// </summary>
        /// <param name="document">The document to be updated</param>
        /// <param name="dataSession">The dataSession used for resources that were loaded from an inputSpace</param>
        /// <returns>Collection of diagnostic information about what was changed in the document</returns>
        IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession);
    }
}
