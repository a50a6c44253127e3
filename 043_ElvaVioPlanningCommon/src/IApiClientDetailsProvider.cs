using ElvaVio.Connection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Contract for classes that want to provide additional client and connection
    /// details that will be passed with all API calls.
    /// </summary>
    public interface IApiClientDetailsProvider
    {
        /// <summary>
        /// Retrieve additional client details asynchronously.
        /// </summary>
        /// <returns>Additional client details</returns>
        Task<IEnumerable<ConnectionProperty>> GetDetailsAsync(string tokenType, string token);
    }
}
