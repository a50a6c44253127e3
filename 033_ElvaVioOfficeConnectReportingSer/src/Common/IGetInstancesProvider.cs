using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common;

/// <summary>
///     Interface that wraps the InstanceProvider.GetInstances method so it can be passed around and shared.
/// </summary>
public interface IGetInstancesProvider
{
    /// <summary>
    ///     Gets the data instance results.
    /// </summary>
    /// <returns> The DataInstanceResult </returns>
    DataInstanceResult GetInstances();
}
