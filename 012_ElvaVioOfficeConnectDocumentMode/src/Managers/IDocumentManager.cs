using System;

namespace ElvaVio.OfficeConnect.DocumentModel.Managers;


/// <summary>
/// Collection of documents keyed by Guid. It also acts as the event invoker, so callers raise
/// document and sheet events through the same object that holds the documents.
/// </summary>
public interface IDocumentManager : IDocumentEventInvoker
{
    /// <summary>
    /// Returns the count of documents in this document collection
    /// </summary>
    int DocumentsCount { get; }

    /// <summary>
    /// Add a document to the collection
    /// </summary>
    void Add(Document document);

    /// <summary>
    /// Creates a new document and returns it.
    /// </summary>
    Document Create();

    /// <summary>
    /// Check if the document is part of this document collection
    /// </summary>
    bool Exists(Document document);

    /// <summary>
    /// Check if a document is part of this document collection using the GUID of document.
    /// </summary>
    bool Exists(Guid id);

    /// <summary>
    /// Gets a document for the given id from the collection.
    /// </summary>
    Document GetDocument(Guid documentId);

    /// <summary>
    /// Delete the given document from the collection
    /// </summary>
    bool Remove(Document document);

    /// <summary>
    /// Delete the document using the unique GUID id from the collection.
    /// </summary>
    bool Remove(Guid id);

    /// <summary>
    /// Deletes all documents from the collection.
    /// </summary>
    void RemoveAllDocuments();

    /// <summary>
    /// Populates a document for the given id if it exists in the collection.
    /// </summary>
    bool TryGet(Guid id, out Document document);
}
