using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common;

/// <summary>
///     Contract for the data instance provider.
/// </summary>
public interface IInstanceProviderAsync
{
    /// <summary>
    ///     Gets the data instance results. This method will return the cached pool of data instances if it exists, otherwise
    ///     it will request new instances.
    /// </summary>
    /// <param name="forceUpdate"> A boolean value indicating whether to force the completion of the request.</param>
    /// <returns> The DataInstanceResult </returns>
    Task<DataInstanceResult> GetInstancesAsync(bool forceUpdate);

    /// <summary>
    ///     Gets the data instance results. This method will return the cached pool of data instances if it exists, otherwise
    ///     it will request new instances.
    /// </summary>
    /// <returns> The DataInstanceResult </returns>
    Task<DataInstanceResult> GetInstancesAsync();

    /// <summary>
    ///     Gets the instance data for the specified instance id.
    /// </summary>
    /// <param name="instanceIdentity"> The identity of the instance.</param>
    /// <returns> The data instance. </returns>
    Task<DataInstance> GetInstanceAsync(Identity instanceIdentity);

    /// <summary>
    ///     Gets the instance data for the specified adapter instance and instance property values.
    /// </summary>
    /// <param name="instanceIdentity"> The identity of the adapter instance.</param>
    /// <param name="instanceProperties"> The instance properties. </param>
    /// <returns> The matching instance data. </returns>
    Task<DataInstance> GetInstanceAsync(Identity instanceIdentity,
        IEnumerable<InstancePropertyValueIdentity> instanceProperties);

    /// <summary>
    ///     Gets the instance product features for the specified instance id.
    /// </summary>
    /// <param name="instanceIdentity"> The identity of the instance.</param>
    /// <returns> The instance product features. </returns>
    Task<InstanceProductFeatures> GetInstanceProductFeaturesAsync(Identity instanceIdentity);
}
