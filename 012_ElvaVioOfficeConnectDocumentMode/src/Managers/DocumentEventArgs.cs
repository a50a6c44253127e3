using System;

namespace ElvaVio.OfficeConnect.DocumentModel.Managers
{
    /// <summary>
    /// <see cref="EventArgs"/> containing data for
    /// events in the <see cref="IDocumentManager"/>.
    /// </summary>
    public class DocumentEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the <see cref="Document"/> that raised the event.
        /// </summary>
        public Document Document { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="DocumentEventArgs"/> class
        /// with the specified arguments.
        /// </summary>
        /// <param name="document">The <see cref="Document"/> that raised the event.</param>
        public DocumentEventArgs(Document document)
        {
            // Every document event carries a document; null is rejected for all derived args.
            this.Document = document ?? throw new ArgumentNullException(nameof(document));
        }
    }
}
