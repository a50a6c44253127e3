using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Defines the contracts that need to be implemented by all the cache classes.
    /// </summary>
    public interface IDataCache
    {
        /// <summary>
        /// Gets a value indicating whether or not the cache supports asynchronous operations. <c>true</c> if 
        /// supported; otherwise, <c>false</c>.
        /// </summary>
        bool SupportsAsync { get; }

        /// <summary>
        /// Stores the response object in the cache.
        /// </summary>
        /// <param name="response">The response object to be cached.</param>
        /// <param name="uniqueName">The unique name of the request to be used while caching the response.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the task.</param>
        /// <returns>The task containing the result if the operation succeeded or not.</returns>
        Task<bool> CacheResponseAsync(Response response, string uniqueName, CancellationToken cancellationToken);

        /// <summary>
        /// Stores the response object in the cache.
        /// </summary>
        /// <param name="response">The response object to be cached.</param>
        /// <param name="uniqueName">The unique name of the request to be used while caching the response.</param>
        /// <returns><c>true</c> if the response is cached successfully, <c>false</c> otherwise.
        /// </returns>
        bool CacheResponse(Response response, string uniqueName);

        /// <summary>
        /// Clears all the cache.
        /// </summary>
        void Clear();
    }
}
