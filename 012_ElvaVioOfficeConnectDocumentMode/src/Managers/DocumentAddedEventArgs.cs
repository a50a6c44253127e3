using System;

namespace ElvaVio.OfficeConnect.DocumentModel.Managers
{
    /// <summary>
    /// <see cref="EventArgs"/> containing data for
    /// the <see cref="IDocumentManager.DocumentAdded"/> event.
    /// </summary>
    public class DocumentAddedEventArgs : DocumentEventArgs
    {
        /// <summary>
        /// Gets the container name of the added document.
        /// </summary>
        public string ContainerName { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="DocumentAddedEventArgs"/> class
        /// with the specified arguments.
        /// </summary>
        /// <param name="document">Document which was added.</param>
        /// <param name="containerName">Name of the container from which the document was added.</param>
        public DocumentAddedEventArgs(Document document, string containerName) : base(document)
        {
            // An empty name is accepted; only null is rejected.
            if (containerName == null)
            {
                throw new ArgumentNullException(nameof(containerName));
            }
            this.ContainerName = containerName;
        }
    }
}
