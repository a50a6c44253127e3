using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common;

/// <summary>
/// Contract for the element data adapter client.
/// </summary>
public interface IElementDataAdapterClient
{
    /// <summary>
    /// Gets the elements for the specified instance.
    /// </summary>
    /// <param name="dataInstance"> The data instance.</param>
    /// <param name="connectionInfo">The connection info.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The element data adapter result.</returns>
    Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, ConnectionInfo connectionInfo,
        CancellationToken cancellationToken);
}
