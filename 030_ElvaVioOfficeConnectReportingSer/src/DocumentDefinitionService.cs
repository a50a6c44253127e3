/*
 * Applies a new report document definition to the workbook by running an
 * EditDocumentDefinitionAction built from it. Both dependencies and the definition are checked for
 * null before use.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using Action = ElvaVio.OfficeConnect.Common.ReversibleAction;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class DocumentDefinitionService
    {
        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;

        public DocumentDefinitionService(IWorkbookClient workbookClient, DocumentManager documentManager)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
        }

        public void UpdateDefinition(ReportDocumentDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            // Action here is the alias for ReversibleAction, not System.Action.
            Action action = new EditDocumentDefinitionAction(workbookClient, documentManager, definition);
            action.Execute();
        }
    }
}
