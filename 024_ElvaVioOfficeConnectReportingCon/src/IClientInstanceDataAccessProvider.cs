using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Provides the client side access to instance data for workbooks.
    /// </summary>
    public interface IClientInstanceDataAccessProvider
    {
        /// <summary>
        /// Gets the provider used to retrieve the data instances.
        /// </summary>
        /// <returns>The instances provider.</returns>
        IGetInstancesProvider GetInstancesProvider();

        /// <summary>
        /// Gets the instance data access for a workbook.
        /// </summary>
        /// <param name="workbookIdentity">The identity of the workbook.</param>
        /// <returns>The instance data access.</returns>
        IInstanceDataAccess GetClientInstanceDataAccess(Identity workbookIdentity);

        /// <summary>
        /// Gets the data instance state provider for a workbook.
        /// </summary>
        /// <param name="workbookIdentity">The identity of the workbook.</param>
        /// <returns>The data instance state provider.</returns>
        IDataInstanceStateProvider GetDataInstanceStateProvider(Identity workbookIdentity);
    }
}
