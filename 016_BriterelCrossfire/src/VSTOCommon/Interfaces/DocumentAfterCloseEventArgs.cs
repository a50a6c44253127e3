using System;

namespace Briterel.Crossfire.VSTOCommon.Interfaces
{
    /// <summary>
    /// An argument passed to the document closed event.
    /// </summary>
    public class DocumentAfterCloseEventArgs : EventArgs
    {
        /// <summary>
        /// Requires a non-null identity; IsLastDocument is not set here, so it stays false until
        /// the raiser assigns it.
        /// </summary>
        public DocumentAfterCloseEventArgs(ElvaVio.Common.Identity documentIdentity)
        {
            // Fails fast so handlers can read DocumentContainerIdentity without null checks.
            this.DocumentContainerIdentity = documentIdentity ?? throw new ArgumentNullException("documentIdentity");
        }

        /// <summary>
        /// Identity for the document.
        /// </summary>
        public ElvaVio.Common.Identity DocumentContainerIdentity { get; }
        /// <summary>
        /// Indicates if the document was the last document that need to be removed/closed.
        /// </summary>
        public bool IsLastDocument { get; set; }
    }
}
