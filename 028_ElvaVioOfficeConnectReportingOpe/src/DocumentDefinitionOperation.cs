/*
 * Replaces a workbook document's report definition by running an EditDocumentDefinitionAction
 * built from the workbook client, the document manager and the new definition. A null definition
 * throws before any action is created.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public class DocumentDefinitionOperation : IDocumentDefinitionOperation
    {
        private readonly IWorkbookClientAsync workbookClient;
        private readonly IDocumentManager documentManager;

        public DocumentDefinitionOperation(
            IWorkbookClientAsync workbookClient,
            IDocumentManager documentManager)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
        }

        public async Task UpdateDefinitionAsync(ReportDocumentDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            var action = new EditDocumentDefinitionAction(
                    this.workbookClient,
                    this.documentManager,
                    definition);

            // ConfigureAwait(false) lets the continuation run without the captured context;
            // nothing runs after this await.
            await action.ExecuteAsync().ConfigureAwait(false);
        }
    }
}
