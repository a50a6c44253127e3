using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// This interface defines support for upgradeable content.
    /// Source in the Reporting document is set to the latest version when the user does a save.
    /// </summary>
    public interface IUpgradeDocument : IVersionedDocument
    {
        /// <summary>
        /// The workbook document that the version data belongs to.
        /// </summary>
        Document Document { get; }
    }
}
