/*
 * Contract for computing a coordinate action result for a data instance over a connection, using a
 * credential passed in by the caller, and cancellable through a token.
 */
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface ICoordinateActionDataAdapterService
    {
        Task<CoordinateActionResult> GetCoordinateActionResultAsync(
            CoordinateActionRequest request, DataInstance instance, ConnectionInfo connectionInfo, ICredential credential, CancellationToken cancellationToken);
    }
}
