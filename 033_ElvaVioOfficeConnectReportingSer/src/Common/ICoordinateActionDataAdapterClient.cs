/*
 * Contract for computing a coordinate action result for a data instance over a connection,
 * cancellable through the token passed in.
 */
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface ICoordinateActionDataAdapterClient
    {
        Task<CoordinateActionResult> GetCoordinateActionResultAsync(
            CoordinateActionRequest request, DataInstance dataInstance, ConnectionInfo connectionInfo, CancellationToken cancellationToken);
    }
}
