using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common;

/// <summary>
///     Contract for the instance data adapter client.
/// </summary>
public interface IInstanceDataAdapterClient
{
    /// <summary>
    ///     Gets the instances for the data adapter.
    /// </summary>
    /// <param name="adapterId">The id of the data adapter.</param>
    /// <param name="connectionInfo">The connection info.</param>
    /// <returns>The instances.</returns>
    Task<DataInstanceResult> GetInstancesAsync(int adapterId, ConnectionInfo connectionInfo);

    /// <summary>
    ///     Gets the instance product features.
    /// </summary>
    /// <param name="dataInstance">The data instance.</param>
    /// <param name="connectionInfo">The connection info.</param>
    /// <returns>The instance product features.</returns>
    Task<InstanceProductFeatures> GetInstanceProductFeaturesAsync(DataInstance dataInstance,
        ConnectionInfo connectionInfo);
}
