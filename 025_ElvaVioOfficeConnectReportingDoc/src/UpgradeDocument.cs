/*
 * Wraps a Document and fetches its ReportDocumentDefinition once, at construction. The wrapper
 * reports the definition's version and revision and whether they count as the latest in
 * ReportDocumentVersion. UpdateVersion stamps that same definition object with the latest numbers
 * and changes nothing else.
 */
using System;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Wrapper class around a Document definition and the IUpgradeDocument interface
    /// that defines the interface for updating document to the latest known version/revision.
    /// </summary>
    public class UpgradeDocument : IUpgradeDocument
    {
        private readonly ReportDocumentDefinition documentDefinition;
        public Document Document { get; }

        public UpgradeDocument(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            this.Document = document;
            this.documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
        }

        public bool IsLatestVersion
        {
            get
            {
                // The version must match exactly, but the revision may be higher. With latest
                // 26.1, version 26 revision 2 counts as latest, and version 27 revision 0 does
                // not.
                return this.documentDefinition.Version == ReportDocumentVersion.LatestVersion &&
                    this.documentDefinition.Revision >= ReportDocumentVersion.LatestRevision;
            }
        }

        public int CurrentVersion { get { return this.documentDefinition.Version; } }
        public int CurrentRevision { get { return this.documentDefinition.Revision; } }

        public void UpdateVersion()
        {
            this.documentDefinition.Version = ReportDocumentVersion.LatestVersion;
            this.documentDefinition.Revision = ReportDocumentVersion.LatestRevision;
        }
    }
}
