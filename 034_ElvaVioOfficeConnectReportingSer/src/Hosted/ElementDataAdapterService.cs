/*
 * Fetches the report elements of a data instance by passing the instance, connection info and
 * credential to the base class's ExecuteActionAsync with a delegate that calls the adapter's
 * element retrieval.
 */
using System.Threading;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services.Hosted
{
    public class ElementDataAdapterService : DataAdapterService, IElementDataAdapterService
    {
        public ElementDataAdapterService(IDataAdapterAccessor adapterAccessor,
            IDataAdapterActionExecuter actionExecuter)
            : base(adapterAccessor, actionExecuter)
        {
        }

        /// <summary>
        /// No argument is null-checked here; the literal true and the cancellation token are passed
        /// unchanged into RetrieveReportElementsAsync.
        /// </summary>
        public async Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance,
            ConnectionInfo connectionInfo, ICredential credential, CancellationToken cancellationToken)
        {
            var result = await ExecuteActionAsync<ReportElementResult>(
                dataInstance, connectionInfo, credential,
                d => d.RetrieveReportElementsAsync(dataInstance, true, cancellationToken)).ConfigureAwait(false);
            
            return result;
        }
    }
}
