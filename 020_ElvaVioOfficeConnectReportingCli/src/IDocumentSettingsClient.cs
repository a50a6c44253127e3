/*
 * Reads settings info and the report definition for a data instance, and applies changes either as
 * a whole definition or as suppression and option settings; both apply overloads report a boolean
 * outcome.
 */
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IDocumentSettingsClient
    {
        Task<DocumentSettingsInfo> GetDocumentSettingsInfoAsync(DataInstance dataInstance);
        Task<ReportDocumentDefinition> GetDocumentDefinitionAsync(DataInstance dataInstance);
        Task<bool> ApplyAsync(DataInstance dataInstance, ReportDocumentDefinition definition);
        Task<bool> ApplyAsync(DataInstance dataInstance, SuppressionInfo suppressionInfo, SettingsOptionInfo optionInfo);
    }
}
