/*
 * Supplies a document-level report definition as the criteria definition of a report criteria
 * service bound to the given data session, and rejects a null definition.
 */
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class DocumentCriteriaService : ReportCriteriaService
    {
        protected override ICriteriaDefinition Definition { get; }

        public DocumentCriteriaService(DataSession session, ReportDocumentDefinition definition) : base(session)
        {
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        }
    }
}
