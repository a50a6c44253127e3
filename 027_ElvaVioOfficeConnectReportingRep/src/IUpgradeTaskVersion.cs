namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade
{
    /// <summary>
    /// The version of a document that an upgrade task applies to: the task upgrades documents
    /// stored at that version or at an older one.
    /// </summary>
    public interface IUpgradeTaskVersion
    {
        /// <summary>
        /// The version of the document the task applies to.
        /// </summary>
        int AppliesToVersion { get; }
    }
}
