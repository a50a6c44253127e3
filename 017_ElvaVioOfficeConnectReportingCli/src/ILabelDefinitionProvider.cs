/*
 * Exposes the label types for a document and one of its sheets, in blocking and task-returning
 * forms that take the same parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public interface ILabelDefinitionProvider
    {
        IEnumerable<LabelTypeInfo> GetLabelTypes(Document document, Sheet sheet);

        Task<IEnumerable<LabelTypeInfo>> GetLabelTypesAsync(Document document, Sheet sheet);

    }
}
