using ElvaVio.OfficeConnect.Reporting.Clients;
using System;

namespace Briterel.Crossfire.VSTOCommon.Interfaces
{
    /// <summary>
    /// Base class for document operation event args. Provides the document path.
    /// </summary>
    public class DocumentOperationEventArgs : EventArgs
    {
        /// <summary>
        /// The path is stored as given, with no null or empty check, so derived event args may
        /// carry a null path.
        /// </summary>
        public DocumentOperationEventArgs(string documentPath)
        {
            DocumentPath = documentPath;
        }

        public string DocumentPath { get; }
    }

    /// <summary>
    /// Before a document is saved.
    /// </summary>
    public class DocumentBeforeSaveEventArgs : DocumentOperationEventArgs
    {
        /// <summary>
        /// The container identity is stored unchecked and may be null; SaveAs distinguishes a save
        /// as from a plain save of the same path.
        /// </summary>
        public DocumentBeforeSaveEventArgs(DocumentContainerIdentity documentContainerIdentity, string documentPath, bool saveAs)
            : base(documentPath)
        {
            SaveAs = saveAs;
            DocumentContainerIdentity = documentContainerIdentity;
        }

        /// <summary>
        /// The document container identity.
        /// </summary>
        public DocumentContainerIdentity DocumentContainerIdentity { get; }
        /// <summary>
        /// Indicates if this is a save as operation.
        /// </summary>
        public bool SaveAs { get; }
    }
}
