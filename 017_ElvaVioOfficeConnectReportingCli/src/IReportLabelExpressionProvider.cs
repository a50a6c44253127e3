/*
 * Produces a label expression string from a data instance, a document and sheet, that sheet's
 * label types and the target locations; the synchronous and asynchronous members take the same
 * five inputs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    public interface IReportLabelExpressionProvider
    {

         string GetExpression(DataInstance dataInstance, Document document, Sheet sheet, IEnumerable<LabelTypeInfo> labelTypeInfos, IEnumerable<ILocationInfo> locationInfos);
         Task<string> GetExpressionAsync(DataInstance dataInstance, Document document, Sheet sheet, IEnumerable<LabelTypeInfo> labelTypeInfos, IEnumerable<ILocationInfo> locationInfos);

    }
}
