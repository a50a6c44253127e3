using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ElvaVio.OfficeConnect.DocumentModel.Managers
{
    /// <summary>
    /// Implementation of a component that manages all document objects.
    /// </summary>
    public sealed class DocumentManager : IDocumentManager, IDocumentEventInvoker
    {
        /// <summary>
        /// Dictionary contains all document objects accessible to all plugins.
        /// </summary>
        private readonly Dictionary<Guid, Document> documents =
            new Dictionary<Guid, Document>();

        /// <summary>
        /// Occurs when a document has been created.
        /// </summary>
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated = delegate { };

        /// <summary>
        /// Occurs when a document is added.
        /// </summary>
        public event EventHandler<DocumentAddedEventArgs> DocumentAdded = delegate { };

        /// <summary>
        /// Occurs when a document is removed from the document manager.
        /// </summary>
        public event EventHandler<DocumentEventArgs> DocumentRemoved = delegate { };

        /// <summary>
        /// Occurs when a property in document was set or removed.
        /// </summary>
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged = delegate { };

        /// <summary>
        /// Occurs when a Sheet property was set or removed.
        /// </summary>
        public event EventHandler<SheetChangedEventArgs> SheetChanged = delegate { };

        /// <summary>
        /// Occurs when a Sheet has been refreshed.
        /// </summary>
        public event EventHandler<SheetChangedEventArgs> SheetRefreshed = delegate { };

        /// <summary>
        /// Gets the total number of documents opened.
        /// </summary>
        public int DocumentsCount
        {
            get
            {
                return this.documents.Count;
            }
        }

        /// <summary>
        /// Occurs when a document is created.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="documentCreatedEventArgs">Event arguments.</param>
        public void OnDocumentCreated(object sender, DocumentCreatedEventArgs documentCreatedEventArgs)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }
            if (documentCreatedEventArgs == null)
            {
                throw new ArgumentNullException(nameof(documentCreatedEventArgs));
            }

            // Events start with an empty delegate, so raising them needs no null check.
            this.DocumentCreated(sender, documentCreatedEventArgs);
        }

        /// <summary>
        /// Occurs when a document is added.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="documentAddedEventArgs">Event arguments.</param>
        public void OnDocumentAdded(object sender, DocumentAddedEventArgs documentAddedEventArgs)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }
            if (documentAddedEventArgs == null)
            {
                throw new ArgumentNullException(nameof(documentAddedEventArgs));
            }

            this.DocumentAdded(sender, documentAddedEventArgs);
        }

        /// <summary>
        /// Occurs when a document is changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="documentChangedEventArgs">Event arguments.</param>
        public void OnDocumentChanged(object sender, DocumentChangedEventArgs documentChangedEventArgs)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }
            if (documentChangedEventArgs == null)
            {
                throw new ArgumentNullException(nameof(documentChangedEventArgs));
            }

            this.DocumentChanged(sender, documentChangedEventArgs);
        }

        /// <summary>
        /// Occurs when a Sheet is changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="sheetChangedEventArgs">Event arguments.</param>
        public void OnSheetChanged(object sender, SheetChangedEventArgs sheetChangedEventArgs)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }
            if (sheetChangedEventArgs == null)
            {
                throw new ArgumentNullException(nameof(sheetChangedEventArgs));
            }

            this.SheetChanged(sender, sheetChangedEventArgs);
        }

        /// <summary>
        /// Occurs when a Sheet is refreshed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="sheetChangedEventArgs">Event arguments.</param>
        public void OnSheetRefreshed(object sender, SheetChangedEventArgs sheetChangedEventArgs)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            if (sheetChangedEventArgs == null)
            {
                throw new ArgumentNullException(nameof(sheetChangedEventArgs));
            }

            this.SheetRefreshed(sender, sheetChangedEventArgs);
        }

        /// <summary>
        /// Returns the document object stored in the manager identified by an id.
        /// </summary>
        /// <param name="id">Document id.</param>
        /// <param name="document">Document.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool TryGet(Guid id, out Document document)
        {
            // Looks up documents by Id; an empty Guid is simply not found.
            return this.documents.TryGetValue(id, out document);
        }
        
        /// <summary>
        /// Returns the document object stored in the manager identified by an id or null if
        /// document is not found.
        /// </summary>
        /// <param name="documentId">Document id.</param>
        /// <returns>Document, or null if document is not found.</returns>
        public Document GetDocument(Guid documentId)
        {
            // An empty id is treated as unknown and returns null without a lookup.
            if (documentId == Guid.Empty)
            {
                return null;
            }

            if (!this.TryGet(documentId, out var document))
            {
                return null;
            }

            return document;
        }

        /// <summary>
        /// Creates an empty <see cref="Document"/>.
        /// </summary>
        /// <returns>Empty document.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Invalid warning. Document parameter is validated in the Add(Document document) method.")]
        public Document Create()
        {
            var document = new Document();
            // The new document is stored, but DocumentCreated is not raised here.
            this.Add(document);
            return document;
        }

        /// <summary>
        /// Checks is a document with a specific id exists in the manager.
        /// </summary>
        /// <param name="id">Document id.</param>
        /// <returns>True if exists, false otherwise.</returns>
        public bool Exists(Guid id)
        {
            return this.documents.ContainsKey(id);
        }

        /// <summary>
        /// Checks if the specified document exists in document manager.
        /// </summary>
        /// <param name="document">Document to check.</param>
        /// <returns>True if it exists, false otherwise.</returns>
        public bool Exists(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            return this.Exists(document.Id);
        }

        /// <summary>
        /// Removes a document object from the manager if it exists.
        /// </summary>
        /// <param name="id">Document id.</param>
        /// <returns>True if document exists and was removed, else False.</returns>
        public bool Remove(Guid id)
        {
            if (!this.documents.TryGetValue(id, out var document))
            {
                return false;
            }

            if (this.documents.Remove(id))
            {
                // DocumentRemoved is raised only after the document is gone from the dictionary.
                this.DocumentRemoved(this, new DocumentEventArgs(document));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the specified document from document manager.
        /// </summary>
        /// <param name="document">Document to remove.</param>
        /// <returns>True if document exists (and was removed), else False.</returns>
        public bool Remove(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            return this.Remove(document.Id);
        }

        /// <summary>
        /// Removed all opened documents in Document Manager.
        /// </summary>
        public void RemoveAllDocuments()
        {
            // Unlike Remove, this raises no DocumentRemoved events.
            this.documents.Clear();
        }

        /// <summary>
        /// Adds a document to the Document Manager.
        /// </summary>
        /// <param name="document">Document object to add.</param>
        public void Add(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // Adding a document whose Id is already stored throws, and Add raises no DocumentAdded
            // event.
            this.documents.Add(document.Id, document);
        }
    }
}
