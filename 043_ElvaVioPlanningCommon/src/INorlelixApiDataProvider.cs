using System;
using System.Threading.Tasks;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Norlelix Planning API data service
    /// </summary>
    public interface INorlelixApiDataProvider<TResponse>
        where TResponse : class
    {
        /// <summary>
        /// Get the data result
        /// </summary>
        /// <param name="apiUrl">Api url</param>
        /// <param name="tokenType">Tenant provided token type to indicate which auth token is required</param>
        /// <param name="token">Tenant provided token</param>
        /// <returns>Data result</returns>
        Task<NorlelixApiResponse<TResponse>> GetDataAsync(Uri apiUrl, string tokenType, string token);
    }
}
