using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.Services.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Centralized data source that provides a common data interface with information from the data adapter.
    /// </summary>
    public interface IInstanceDataService : IInstanceDataProvider, IInstanceElementsProvider, IInstanceProvider, IGetInstancesProvider, IInstanceDataCache
    {
        /// <summary>
        /// Clears all saved instance data (elements, relevant types, etc).
        /// </summary>
        /// <param name="clearSharedCredentials">True if it should clear shared credentials. Shared credentials should not 
        /// be cleared if the adapter is still running.</param>
        void CleanUp(bool clearSharedCredentials);
    }
}
