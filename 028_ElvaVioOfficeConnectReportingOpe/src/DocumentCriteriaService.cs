/*
 * Serves report criteria from a ReportDocumentDefinition held in memory. When built with a
 * document, it announces criteria changes as content changes of that document. GetDefinition hands
 * back the stored definition as an already completed task.
 */
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public class DocumentCriteriaService : ReportCriteriaService
    {
        private readonly IDocumentEventInvoker documentEventInvoker;
        private readonly Document document;
        private readonly ICriteriaDefinition definition;

        protected override Task<ICriteriaDefinition> GetDefinition()
        {
            return Task.FromResult(this.definition);
        }

        public DocumentCriteriaService(IDataAccessClient dataAccessClient, ReportDocumentDefinition definition)
            : base(dataAccessClient)
        {
            this.definition = Throw.IfNull(definition, nameof(definition));
        }

        /// <summary>
        /// The document is null-checked inside the chained call because that call runs before this
        /// body; the document's report definition becomes the definition that is served.
        /// </summary>
        public DocumentCriteriaService(
            IDataAccessClient dataAccessClient,
            Document document,
            IDocumentEventInvoker documentEventInvoker)
            : this(dataAccessClient, Throw.IfNull(document, nameof(document)).GetDefinition<ReportDocumentDefinition>())
        {
            this.document = Throw.IfNull(document, nameof(document));
            this.documentEventInvoker = Throw.IfNull(documentEventInvoker, nameof(documentEventInvoker));
        }

        protected override Task OnCriteriaDefinitionChanged()
        {
            // With the definition-only constructor the invoker is null, so no event is raised.
            this.documentEventInvoker?.OnDocumentChanged(this, new DocumentChangedEventArgs(this.document, DocumentChangeType.Content));

            return Task.CompletedTask;
        }
    }
}
