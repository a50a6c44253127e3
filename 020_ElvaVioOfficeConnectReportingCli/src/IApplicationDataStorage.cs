#region

using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;

#endregion

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Loads and stores the report document kept with a workbook, with sync and async forms of the
    /// same operations; the document is keyed by the workbook's document id.
    /// </summary>
    public interface IApplicationDataStorage
    {
        /// <summary>
        ///     Indicates if the specified <see cref="IWorkbookClientAsync"/>'s document id has a document.
        /// </summary>
        bool IsWorkbookMissingDocument(IWorkbookClientAsync workbookClient);

        /// <summary>
        ///     Async indication if the specified <see cref="IWorkbookClientAsync"/>'s document id has a document.
        /// </summary>
        Task<bool> IsWorkbookMissingDocumentAsync(IWorkbookClientAsync workbookClient);

        /// <summary>
        ///     Attempts to load the specified <see cref="IWorkbookClientAsync"/>'s related <see cref="Document"/>.
        /// </summary>
        /// <param name="dataInstanceStateProvider">
        ///     <see cref="IDataInstanceClient"/> that will be asked about the users selection.  Used to prevent the user from changing data instances.
        /// </param>
        Task<LoadDocumentResult> LoadDocumentAsync(IWorkbookClientAsync workbookClient, IDataInstanceClient dataInstanceStateProvider);

        /// <summary>
        ///     Attempts to load the specified <see cref="IWorkbookClientAsync"/>'s related <see cref="Document"/>.
        /// </summary>
        /// <param name="dataInstanceStateProvider">
        ///     <see cref="IDataInstanceClient"/> that will be asked about the users selection.  Used to prevent the user from changing data instances.
        /// </param>
        LoadDocumentResult LoadDocument(IWorkbookClientAsync workbookClient, IDataInstanceClient dataInstanceStateProvider);

        /// <summary>
        /// Asynchronously stores the document of the specified <see cref="IWorkbookClientAsync"/>.
        /// </summary>
        /// <param name="workbookClient">The <see cref="IWorkbookClientAsync"/> to store the document of.</param>
        /// <param name="saveAs">Determines if the document will be [re]named.  This is only relevant if the document is a template.</param>
        Task StoreDocumentAsync(IWorkbookClientAsync workbookClient, bool saveAs);

        /// <summary>
        /// Stores the document of the specified <see cref="IWorkbookClientAsync"/>.
        /// </summary>
        /// <param name="workbookClient">The <see cref="IWorkbookClientAsync"/> to store the document of.</param>
        /// <param name="saveAs">Determines if the document will be [re]named.  This is only relevant if the document is a template.</param>
        void StoreDocument(IWorkbookClientAsync workbookClient, bool saveAs);

        /// <summary>
        /// Overload of store that adds the isInternal flag and lets the caller choose, with
        /// storeSheets, whether sheets are stored together with the document.
        /// </summary>
        Task StoreDocumentAsync(IWorkbookClientAsync workbookClient, bool saveAs, bool isInternal, bool storeSheets);

        /// <summary>
        ///     Unloads the document with the specified document Id.
        /// </summary>
        void UnloadDocument(Guid documentId);

        /// <summary>
        ///     Asynchronously stores a sheet in the specified document using the specified <see cref="IWorkbookClientAsync"/>.
        /// </summary>
        Task StoreSheetAsync(IWorkbookClientAsync workbookClient, Document document, Sheet sheet);

        /// <summary>
        ///     Asynchronously removes a sheet in storage for a specified document.
        /// </summary>
        Task RemoveSheetAsync(IWorkbookClientAsync workbookClient, Document document, Sheet sheet);
    }
}
