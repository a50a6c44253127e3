/*
 * Requests a coordinate action result for a data instance: the inputs are null-checked, then the
 * base class's ExecuteActionAsync is given the instance, connection and credential along with a
 * delegate that forwards the request, instance and cancellation token to the adapter object it
 * supplies.
 */
using System.Threading;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services.Hosted
{
    public class CoordinateActionDataAdapterService : DataAdapterService, ICoordinateActionDataAdapterService
    {
        public CoordinateActionDataAdapterService(IDataAdapterAccessor adapterAccessor,
            IDataAdapterActionExecuter actionExecuter) : base(adapterAccessor, actionExecuter)
        {
        }

        public async Task<CoordinateActionResult> GetCoordinateActionResultAsync(
            CoordinateActionRequest request, DataInstance instance, ConnectionInfo connectionInfo, ICredential credential, CancellationToken cancellationToken)
        {
            Throw.IfNull(request, nameof(request));
            Throw.IfNull(instance, nameof(instance));
            Throw.IfNull(connectionInfo, nameof(connectionInfo));
            Throw.IfNull(credential, nameof(credential));

            // The cancellation token is passed only into the adapter call inside the delegate, not
            // to ExecuteActionAsync itself.
            var result = await ExecuteActionAsync<CoordinateActionResult>(instance, connectionInfo, credential, d => d.GetCoordinateActionResult(request, instance, cancellationToken)).ConfigureAwait(false);

            return result;
        }
    }
}
