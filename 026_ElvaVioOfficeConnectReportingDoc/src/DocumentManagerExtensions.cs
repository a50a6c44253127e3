/*
 * Extension methods on the document manager link a container client to a Document through the
 * document id the client stores. GetOrCreateDocumentAsync treats Guid.Empty as meaning no document
 * yet exists. It then creates one, writes its id and version back to the client and raises
 * DocumentCreated; a non-empty id the manager lacks throws instead.
 * GetOrCreateReportingDocumentAsync builds on it and, the first time only, attaches a
 * ReportDocumentDefinition built from adapter report settings and application settings, then
 * raises a Created change. The other members register existing documents, fetch a document or its
 * report definition, and resolve the report date through the session calendar.
 */
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public static class DocumentManagerExtensions
    {
        /// <summary>
        /// Get or create a new document. The document manager is used to notify listeners that a new document was created. 
        /// </summary>
        public static Document GetOrCreateDocument(this DocumentManager documentManager, IDocumentContainerClient containerClient)
        {
            // Blocks the caller until the async version has created or found the document.
            return documentManager.GetOrCreateDocumentAsync(containerClient).GetAwaiter().GetResult();
        }

        public static async Task<Document> GetOrCreateDocumentAsync(this IDocumentManager documentManager, IDocumentContainerClientAsync containerClient)
        {
            Throw.IfNull(containerClient, nameof(containerClient));
            Throw.IfNull(documentManager, nameof(documentManager));

            var id = await containerClient.GetDocumentIdAsync().ConfigureAwait(false);
            Document document;
            // An empty id is the signal that the container has never been linked to a document.
            if (id == System.Guid.Empty)
            {
                document = documentManager.Create();
                await containerClient.SetDocumentIdAsync(document.Id).ConfigureAwait(false);
                // The id is written before the version, and DocumentCreated is raised last with
                // the container's name, after the client is fully updated.
                await containerClient.StoreVersionAsync().ConfigureAwait(false);
                documentManager.OnDocumentCreated(documentManager, new DocumentCreatedEventArgs(document, await containerClient.GetNameAsync().ConfigureAwait(false)));
            }
            else if (!documentManager.TryGet(id, out document))
            {
                throw new System.InvalidOperationException("Document id not found in manager.");
            }

            return document;
        }

        public static Document GetOrCreateReportingDocument(this DocumentManager documentManager, IDocumentContainerClient containerClient,
            System.DateTime reportDate, ReportInstanceInfo instanceInfo, IApplicationSettings applicationSettings)
        {
            return documentManager.GetOrCreateReportingDocumentAsync(containerClient, reportDate, instanceInfo, applicationSettings).GetAwaiter().GetResult();
        }

        public static async Task<Document> GetOrCreateReportingDocumentAsync(this IDocumentManager documentManager, IDocumentContainerClientAsync containerClient,
            System.DateTime reportDate, ReportInstanceInfo instanceInfo, IApplicationSettings applicationSettings)
        {
            Throw.IfNull(documentManager, nameof(documentManager));
            Throw.IfNull(instanceInfo, nameof(instanceInfo));
            Throw.IfNull(applicationSettings, nameof(applicationSettings));

            var document = await documentManager.GetOrCreateDocumentAsync(containerClient).ConfigureAwait(false);
            // The definition is attached only once. On later calls reportDate, instanceInfo and
            // applicationSettings are ignored and the existing document is returned unchanged.
            if (document.GetDefinition<ReportDocumentDefinition>() == null)
            {
                // The adapter chosen by DataAdapterId supplies the defaults for relative dates and
                // unknown filters. The options are then passed through ReadSettings with the
                // application settings before being stored.
                var adapterSettings = AdapterObjectCreator.CreateReportSettings(instanceInfo.DataAdapterId);
                var reportOptions = new ReportOptions(adapterSettings.AreDatesRelativeDefault)
                {
                    EnableUnknownFilters = adapterSettings.EnableUnknownFilters
                };
                var documentDefinition = new ReportDocumentDefinition(
                    reportDate,
                    instanceInfo,
                    reportOptions.ReadSettings(applicationSettings)
                );
                document.AddDefinition(documentDefinition);
                // Raised after AddDefinition, so listeners handling Created see the new definition
                // on the document.
                documentManager.OnDocumentChanged(documentManager, new DocumentChangedEventArgs(document, DocumentChangeType.Created));
            }
            return document;
        }

        public static async System.Threading.Tasks.Task AddDocumentAsync(this IDocumentManager documentManager, Document document,
            IWorkbookClientAsync containerClient)
        {
            // Defaults to writing the document id and version into the container.
            await documentManager.AddDocumentAsync(document, containerClient, true).ConfigureAwait(false);
        }

        public static async System.Threading.Tasks.Task AddDocumentAsync(this IDocumentManager documentManager, Document document,
            IWorkbookClientAsync containerClient, bool setIdAndVersion)
        {
            if (containerClient == null)
            {
                throw new System.ArgumentNullException(nameof(containerClient));
            }
            if (documentManager == null)
            {
                throw new System.ArgumentNullException(nameof(documentManager));
            }
            if (document == null)
            {
                throw new System.ArgumentNullException(nameof(document));
            }

            // The document is registered with the manager before the container is touched or the
            // event fires.
            documentManager.Add(document);
            if (setIdAndVersion)
            {
                await containerClient.SetDocumentIdAsync(document.Id).ConfigureAwait(false);
                await containerClient.StoreVersionAsync().ConfigureAwait(false);
            }
            // DocumentAdded is raised whether or not the id and version were written.
            documentManager.OnDocumentAdded(documentManager, new DocumentAddedEventArgs(document, await containerClient.GetNameAsync().ConfigureAwait(false)));
        }

        public static Document GetDocument(this DocumentManager documentManager, IDocumentContainerClient containerClient)
        {
            if (containerClient == null)
            {
                throw new System.ArgumentNullException(nameof(containerClient));
            }
            if (documentManager == null)
            {
                throw new System.ArgumentNullException(nameof(documentManager));
            }
            var docId = containerClient.GetDocumentId();

            return documentManager.GetDocument(docId); 
        }

        public static async Task<Document> GetDocumentAsync(this IDocumentManager documentManager, IDocumentContainerClientAsync containerClient)
        {
            Throw.IfNull(containerClient, nameof(containerClient));
            Throw.IfNull(documentManager, nameof(documentManager));
            var docId = await containerClient.GetDocumentIdAsync().ConfigureAwait(false);
            return documentManager.GetDocument(docId);
        }

        public static ReportDocumentDefinition GetReportDocumentDefinition(this DocumentManager documentManager, IDocumentContainerClient containerClient)
        {
            if (documentManager == null)
            {
                throw new System.ArgumentNullException(nameof(documentManager));
            }
            if (containerClient == null)
            {
                throw new System.ArgumentNullException(nameof(containerClient));
            }

            var docId = containerClient.GetDocumentId();
            // An empty id returns null without asking the manager.
            if (docId != System.Guid.Empty)
            {
                Document document;
                // The TryGet return value is not checked; the null-conditional call below handles
                // a null document.
                documentManager.TryGet(docId, out document);
                return document?.GetDefinition<ReportDocumentDefinition>();
            }

            return null;
        }
        
        /// <summary>
        /// Get the report date from the report document definition or today if no report date exist for the document, as a valid calendar date.
        /// </summary>
        public static System.DateTime GetValidReportDate(this DocumentManager documentManager, DataSession dataSession, ISpreadsheetApplicationClient applicationClient)
        {
            if (documentManager == null)
            {
                throw new System.ArgumentNullException(nameof(documentManager));
            }
            if (dataSession == null)
            {
                throw new System.ArgumentNullException(nameof(dataSession));
            }
            if (applicationClient == null)
            {
                throw new System.ArgumentNullException(nameof(applicationClient));
            }

            // The definition is read for the active workbook. With no document or no definition,
            // the date falls back to today.
            var definition = documentManager.GetReportDocumentDefinition(applicationClient.GetActiveWorkbookClient());
            var reportDate = definition?.ReportDate ?? System.DateTime.Today;
            // The calendar manager maps the chosen date to a valid calendar date before it is
            // returned.
            return dataSession.CalendarManager.GetValidReportDate(reportDate);
        }
    }
}
