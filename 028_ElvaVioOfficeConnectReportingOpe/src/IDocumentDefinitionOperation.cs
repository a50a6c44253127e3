/*
 * Declares an asynchronous update that takes a whole report document definition.
 */
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    public interface IDocumentDefinitionOperation
    {
        Task UpdateDefinitionAsync(DocumentModel.ReportDocumentDefinition definition);
    }
}
