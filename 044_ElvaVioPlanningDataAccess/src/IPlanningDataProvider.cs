/*
 * Declares a contract for submitting typed requests and getting typed responses, synchronously or
 * as tasks, with overloads that take a cancellation token or a caching flag, and for registering
 * caches and data sources. A second generic contract describes an action that produces a value
 * asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    public interface IPlanningDataProvider
    {
        void ClearCache();

        void RegisterDataCache(IDataCache dataCache);

        void RegisterDataSource(IDataSource dataSource);

        /// <summary>
        /// The request's type argument fixes the response type that Submit returns.
        /// </summary>
        TResponse Submit<TResponse>(Request<TResponse> request) where TResponse : Response;

        TResponse Submit<TResponse>(Request<TResponse> request, bool cacheResponse) where TResponse : Response;

        TResponse Submit<TResponse>(Request<TResponse> request, CancellationToken cancellationToken) where TResponse : Response;

        Task<TResponse> SubmitAsync<TResponse>(Request<TResponse> request, CancellationToken cancellationToken) where TResponse : Response;

        Task<TResponse> SubmitAsync<TResponse>(Request<TResponse> request, CancellationToken cancellationToken, bool cacheResponse) where TResponse : Response;
    }

    public interface IPlanningDataProviderAction<T>
    {
        Task<T> ExecuteAsync(CancellationToken cancellationToken);
    }
}
