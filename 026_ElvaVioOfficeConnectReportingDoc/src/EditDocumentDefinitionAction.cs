using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Edits the report document definition belonging to a document
    /// </summary>
    public class EditDocumentDefinitionAction : ReversibleAsyncAction
    {
        private readonly IWorkbookClientAsync workbookClient;
        private readonly IDocumentManager documentManager;
        private readonly ReportDocumentDefinition definition;
        private Document document;
        private ReportDocumentDefinition previousDefinition;

        public EditDocumentDefinitionAction(IWorkbookClientAsync workbookClient,
                                            IDocumentManager documentManager,
                                            ReportDocumentDefinition newDefinition)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));

            this.definition = newDefinition ?? throw new ArgumentNullException(nameof(newDefinition));
        }

        protected override async Task<ActionResult> ExecuteInternalAsync()
        {
            Document document = await this.documentManager.GetOrCreateDocumentAsync(this.workbookClient).ConfigureAwait(false);

            // This action is also used when refreshing a document. In this scenario, the document would already have a report document definition
            // So remove the existing definition, and add the new one
            ReportDocumentDefinition existingDefinition = document.GetDefinition<ReportDocumentDefinition>();
            this.document = document;
            this.previousDefinition = existingDefinition;
            // The existing definition is removed first so the document never holds two report
            // document definitions.
            if(existingDefinition != null)
            {
                document.RemoveDefinition<ReportDocumentDefinition>();
            }
            document.AddDefinition(this.definition);

            IDocumentEventInvoker invoker = this.documentManager;
            // The event type tells listeners whether this is a first load (Open) or a replacement
            // (Refresh).
            invoker.OnDocumentChanged(this, new DocumentChangedEventArgs(document, (existingDefinition == null ? DocumentChangeType.Open : DocumentChangeType.Refresh)));

            return ActionResult.Success;
        }

        protected override Task<ActionResult> RevertInternalAsync()
        {
            // The definition that Execute replaced is put back; when there was none, the document
            // is left without one.
            this.document.RemoveDefinition<ReportDocumentDefinition>();
            if (this.previousDefinition != null)
            {
                this.document.AddDefinition(this.previousDefinition);
            }

            IDocumentEventInvoker invoker = this.documentManager;
            invoker.OnDocumentChanged(this, new DocumentChangedEventArgs(this.document, DocumentChangeType.Refresh));

            return Task.FromResult(ActionResult.Success);
        }
    }
}
