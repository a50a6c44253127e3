/*
 * Creates an ICriteriaProvider asynchronously from a data instance, a book name and a report
 * document definition.
 */
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ICriteriaAccessFactory
    {
        Task<ICriteriaProvider> CreateCriteriaProviderAsync(ElvaVio.Reporting.DataAdapter.DataInstance instance, string bookName, ReportDocumentDefinition documentDefinition);
        /// <summary>
        /// This overload takes the same inputs plus an includeRestrictedDefaults flag, which is
        /// handed on to the implementation.
        /// </summary>
        Task<ICriteriaProvider> CreateCriteriaProviderAsync(ElvaVio.Reporting.DataAdapter.DataInstance instance, string bookName, ReportDocumentDefinition documentDefinition, bool includeRestrictedDefaults);
    }
}
