/*
 * The factory creates this for one data instance and connection, so calls pass only the request
 * and a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface ICoordinateActionResultProvider
    {
        Task<CoordinateActionResult> GetCoordinateActionResultAsync(CoordinateActionRequest request, CancellationToken cancellationToken);
    }
}
