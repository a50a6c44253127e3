using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common;

/// <summary>
///     Wraps the instance data adapter client.
/// </summary>
public interface IInstanceDataAdapterService
{
    /// <summary>
    ///     Gets the instances for the specified data adapter.
    /// </summary>
    /// <param name="adapterId">The id of the data adapter.</param>
    /// <param name="connectionInfo">The connection info.</param>
    /// <param name="credential">The credential.</param>
    /// <returns>The instances.</returns>
    Task<DataInstanceResult> GetInstancesAsync(int adapterId, ConnectionInfo connectionInfo, ICredential credential);

    /// <summary>
    ///     Gets the instance product features.
    /// </summary>
    /// <param name="dataInstance">The data instance.</param>
    /// <param name="connectionInfo">The connection info.</param>
    /// <param name="credential">The credential.</param>
    /// <returns>The instance product features.</returns>
    Task<InstanceProductFeatures> GetInstanceProductFeaturesAsync(DataInstance dataInstance,
        ConnectionInfo connectionInfo,
        ICredential credential);
}
