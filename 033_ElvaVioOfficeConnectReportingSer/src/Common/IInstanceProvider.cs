using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common;

/// <summary>
///     Contract for the instance provider.
/// </summary>
public interface IInstanceProvider : IGetInstancesProvider
{
    /// <summary>
    ///     Gets the instances.
    /// </summary>
    /// <param name="forceUpdate"> A boolean value indicating whether to force the completion of the request.</param>
    /// <returns> The DataInstance results. </returns>
    DataInstanceResult GetInstances(bool forceUpdate);

    /// <summary>
    ///     Gets the data instance for the specified instance id.
    /// </summary>
    /// <param name="instanceIdentity"> The identity of the instance.</param>
    /// <returns> The instance data. </returns>
    DataInstance GetInstance(Identity instanceIdentity);

    /// <summary>
    ///     Gets the data instance for the specified instance id and instance properties.
    /// </summary>
    /// <param name="instanceIdentity"> The identity of the instance.</param>
    /// <param name="instanceProperties"> The instance properties.</param>
    /// <returns> The instance data.</returns>
    DataInstance GetInstance(Identity instanceIdentity, IEnumerable<InstancePropertyValueIdentity> instanceProperties);
}
