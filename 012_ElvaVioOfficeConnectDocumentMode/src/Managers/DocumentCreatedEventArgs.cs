using System;

namespace ElvaVio.OfficeConnect.DocumentModel.Managers
{
    /// <summary>
    /// <see cref="EventArgs"/> containing data for
    /// the <see cref="IDocumentManager.DocumentCreated"/> event.
    /// </summary>
    public class DocumentCreatedEventArgs : DocumentEventArgs
    {
        /// <summary>
        /// Gets the container name of the newly created document.
        /// </summary>
        public string ContainerName { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="DocumentCreatedEventArgs"/> class
        /// with the specified arguments.
        /// </summary>
        /// <param name="document">The document which was created.</param>
        /// <param name="containerName">Name of the container where the document exists.
        /// (e.g. this is the name of the file where the document is going to be saved).</param>
        public DocumentCreatedEventArgs(Document document, string containerName) 
            : base(document)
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
