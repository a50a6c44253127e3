using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Provides a layered architecture in front of a Planning data source with multiple underlying 
    /// <see cref="IDataSource"/>s and caches. Therefore, a request's response can come from data sources 
    /// which are not directly calling Planning instances such as <see cref="XmlDataSource"/> while also getting 
    /// cached into instances of <see cref="IDataCache"/>.
    /// </summary>
    public class PlanningDataProvider : IPlanningDataProvider
    {
        private readonly ConcurrentDictionary<string, Response> responseCache = new ConcurrentDictionary<string, Response>();
        /// <summary>
        /// Holds one semaphore per request UniqueName. It is guarded by generalLock because
        /// Dictionary is not thread-safe. Entries stay for the provider's lifetime, so every call
        /// for a given name gets the same semaphore.
        /// </summary>
        private readonly Dictionary<string, SemaphoreSlim> requestLocks = new Dictionary<string, SemaphoreSlim>();
        private readonly object generalLock = new object();

        /// <summary>
        /// Built once, on the first submit, and the source list is fixed from then on.
        /// PlanningVersionedDataProvider fetches the model version inside GetDataSources, so that
        /// check also runs only once.
        /// </summary>
        private readonly Lazy<IEnumerable<IDataSource>> dataSources;
        protected IEnumerable<IDataSource> RegisteredSources => registeredSources;
        /// <summary>
        /// Registration order is priority order. The first source to return a non-null response
        /// wins.
        /// </summary>
        private readonly List<IDataSource> registeredSources = new List<IDataSource>();
        /// <summary>
        /// Every registered cache receives the responses submitted with cacheResponse set to true.
        /// Caches may be added at any time, unlike sources.
        /// </summary>
        private readonly List<IDataCache> dataCaches = new List<IDataCache>();

        private readonly HashSet<string> handledResponses = new HashSet<string>();

        /// <summary>
        /// Instantiates a new instance of the <see cref="PlanningDataProvider"/> class.
        /// </summary>
        public PlanningDataProvider() => dataSources = new Lazy<IEnumerable<IDataSource>>(GetDataSources);

        /// <summary>
        /// Returns an object of the response type for the specified request by processing the <paramref name="request"/> 
        /// either by retrieving data sources or caches. If the request is not handled locally, then a request is made 
        /// to the Planning instance. See <see cref="IDataProvider.Submit{TResponse}(Request{TResponse})"/>.
        /// </summary>
        /// <typeparam name="TResponse">The response type to be returned from the call.</typeparam>
        /// <param name="request">The request object encapsulating the request parameters.</param>
        /// <returns>The response of type, <typeparamref name="TResponse"/>, which is serialized from the output of 
        /// the API call.</returns>
        public TResponse Submit<TResponse>(Request<TResponse> request) where TResponse : Response => this.Submit(request, CancellationToken.None);

        /// <summary>
        /// Returns an object of the response type for the specified request by processing the <paramref name="request"/> 
        /// either by retrieving data sources or caches. If the request is not handled locally, then a request is made 
        /// to the Planning instance. See <see cref="IDataProvider.Submit{TResponse}(Request{TResponse}, CancellationToken)"/>.
        /// </summary>
        /// <typeparam name="TResponse">The response type to be returned from the call.</typeparam>
        /// <param name="request">The request object encapsulating the request parameters.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the task.</param>
        /// <returns>The response of type, <typeparamref name="TResponse"/>, which is serialized from the output of 
        /// the API call.</returns>
        public TResponse Submit<TResponse>(Request<TResponse> request, CancellationToken cancellationToken) where TResponse : Response
        {
            try
            {
                // Blocks on the async path. The AggregateException from Result is unwrapped so
                // sync callers see the same exception types as async ones.
                return SubmitAsync(request, cancellationToken).Result;
            }
            catch (AggregateException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Returns an object of the response type for the specified request by processing the <paramref name="request"/> 
        /// either by retrieving data sources or caches. If the request is not handled locally, then a request is made 
        /// to the Planning instance. See <see cref="IDataProvider.Submit{TResponse}(Request{TResponse})"/> .
        /// </summary>
        /// <typeparam name="TResponse">The response type to be returned from the call.</typeparam>
        /// <param name="request">The request object encapsulating the request parameters.</param>
        /// <param name="cacheResponse">Caches the response from the API call, default is true.</param>
        /// <returns>The response of type, <typeparamref name="TResponse"/>, which is serialized from the output of 
        /// the API call.</returns>
        public TResponse Submit<TResponse>(Request<TResponse> request, bool cacheResponse)
            where TResponse : Response => SubmitAsync(request, CancellationToken.None, cacheResponse).Result;

        /// <summary>
        /// Returns an object of the response type for the specified request by processing the <paramref name="request"/> 
        /// either by retrieving data sources or caches indirectly by submitting an asynchronous request to the Planning 
        /// instance. See <see cref="IDataProvider.SubmitAsync{TResponse}(Request{TResponse}, CancellationToken)"/> .
        /// </summary>
        /// <typeparam name="TResponse">The response type to be returned from the call.</typeparam>
        /// <param name="request">The request object encapsulating the request parameters.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the task.</param>
        /// <returns>A task that represents an asynchronous operation.</returns>
        public async Task<TResponse> SubmitAsync<TResponse>(Request<TResponse> request, CancellationToken cancellationToken) where TResponse : Response
        {
            return await SubmitAsync(request, cancellationToken, cacheResponse: true).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns an object of the response type for the specified request by processing the <paramref name="request"/> 
        /// either by retrieving data sources or caches indirectly by submitting an asynchronous request to the Planning 
        /// instance. See <see cref="IDataProvider.SubmitAsync{TResponse}(Request{TResponse}, CancellationToken)"/> .
        /// </summary>
        /// <typeparam name="TResponse">The response type to be returned from the call.</typeparam>
        /// <param name="request">The request object encapsulating the request parameters.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the task.</param>
        /// <param name="cacheResponse">Caches the response from the API call, default is true.</param>
        /// <returns>A task that represents an asynchronous operation.</returns>
        public async Task<TResponse> SubmitAsync<TResponse>(Request<TResponse> request, CancellationToken cancellationToken, bool cacheResponse)
            where TResponse : Response
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Calls with the same UniqueName run one at a time. A second caller waits, then walks
            // the sources again, so a cache the first one wrote can serve it. Different names run
            // concurrently.
            string uniqueRequestName = request.UniqueName;
            TResponse result = await LockAsync(ObtainRequestLock(uniqueRequestName), async () =>
            {
                // Retrieve the response.
                foreach (IDataSource dataSource in dataSources.Value)
                {
                    // Cancellation between sources yields null instead of throwing. Cancellation
                    // while still waiting for the lock throws OperationCanceledException from
                    // WaitAsync.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    // An exception from a source is not caught. It ends the walk, and later
                    // sources are not tried.
                    TResponse response = await dataSource
                        .GetResponseAsync<TResponse, Request<TResponse>>(request, cancellationToken)
                        .ConfigureAwait(false);

                    // If the response is a valid one, cache it and return.
                    if (response != null)
                    {
                        // Caching happens while the per-name lock is held, so the next waiter for
                        // this name can find the stored copy.
                        if (cacheResponse)
                        {
                            await CacheResponse(response, uniqueRequestName, cancellationToken).ConfigureAwait(false);
                        }

                        return response;
                    }
                }

                // Null when every source returned null.
                return null;
            },
            cancellationToken).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// See <see cref="IPlanningDataProvider.ClearCache"/>.
        /// </summary>
        public void ClearCache()
        {
            lock (generalLock)
            {
                foreach (IDataCache dataCache in dataCaches)
                {
                    dataCache?.Clear();
                }
            }
        }

        /// <summary>
        /// Registers the specified <paramref name="dataSource"/> with the internal list of sources that could be used to serve requests.
        /// </summary>
        /// <param name="dataSource">An instance of <see cref="IDataSource"/> that needs to be registered.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataSource"/> cannot be null.</exception>
        public virtual void RegisterDataSource(IDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new System.ArgumentNullException(nameof(dataSource));
            }

            // Sources are fixed once the lazy list has been built, so a later registration would
            // never be consulted.
            if (dataSources.IsValueCreated)
            {
                throw new InvalidOperationException("No data source can be assigned after using the provider to submit requests.");
            }

            registeredSources.Add(dataSource);
        }

        /// <summary>
        /// Registers the specified data cache for the purposes of saving responses in addition to pulling responses 
        /// from the cache.
        /// </summary>
        /// <param name="dataCache">An object that implements the data cache functionality defined by 
        /// <see cref="IDataCache"/>.</param>
        /// <exception cref="ArgumentNullException">Thrown if the specified <paramref name="dataCache"/> is null.</exception>
        public void RegisterDataCache(IDataCache dataCache)
        {
            if (dataCache == null)
            {
                throw new ArgumentNullException(nameof(dataCache));
            }

            lock (generalLock)
            {
                dataCaches.Add(dataCache);
            }
        }

        /// <summary>
        /// Stores the <paramref name="response"/> data into all the local caches.
        /// </summary>
        /// <param name="response">The response object that should be stored into local data caches.</param>
        /// <param name="uniqueRequestName">The name of the request which identifies the response.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the task.</param>
        /// <returns>The task object.</returns>
        protected async Task CacheResponse(Response response, string uniqueRequestName, CancellationToken cancellationToken)
        {
            // Caches are written one after another in registration order. Cancellation stops
            // before the remaining caches, and those already written keep the response. The list is
            // copied under generalLock, so a cache registered meanwhile waits for the next response.
            IDataCache[] caches;
            lock (generalLock)
            {
                caches = dataCaches.ToArray();
            }

            foreach (IDataCache dataCache in caches)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                if (dataCache.SupportsAsync)
                {
                    // Failures from an async cache are logged rather than rethrown, so the loop
                    // continues. If the token is cancelled before the continuation runs, the
                    // continuation is cancelled and this await throws.
                    await dataCache.CacheResponseAsync(response, uniqueRequestName, cancellationToken)
                        .ContinueWith(
                            prevTask =>
                            {
                                if (prevTask.Exception != null)
                                {
                                    Logger.LogException(prevTask.Exception);
                                }
                                else
                                {
                                    LogCacheResult(prevTask.Result);
                                }
                            },
                            cancellationToken,
                            TaskContinuationOptions.None,
                            TaskScheduler.Current)
                        .ConfigureAwait(false);
                }
                else
                {
                    // Exceptions from a synchronous cache are not caught here, and the caches
                    // after it are skipped.
                    LogCacheResult(dataCache.CacheResponse(response, uniqueRequestName));
                }

                // Captures the current iteration's dataCache. foreach gives each iteration its own
                // variable, so the logged type is the right one.
                void LogCacheResult(bool result)
                {
                    if (!result)
                    {
                        Logger.WriteVerbose("A data cache of type: " + dataCache.GetType().Name + " could not store response of type: " + uniqueRequestName);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the list of data sources in the order of priority which would be used while executing requests.
        /// </summary>
        /// <returns>The list of <see cref="IDataSource"/>s.</returns>
        protected virtual IEnumerable<IDataSource> GetDataSources() => RegisteredSources;

        /// <summary>
        /// Returns a lock for the request thread.
        /// </summary>
        /// <param name="request">The request being locked.</param>
        /// <returns>The lock for the thread.</returns>
        private SemaphoreSlim ObtainRequestLock(string request)
        {
            // The lookup and the insert must be one step. Otherwise two first callers for the same
            // name could each create a semaphore and fail to exclude each other.
            lock (generalLock)
            {
                if (requestLocks.TryGetValue(request, out SemaphoreSlim currentLock))
                {
                    return currentLock;
                }

                // A count of 1 with a maximum of 1 makes this a mutual-exclusion lock per request
                // name.
                SemaphoreSlim newLock = new SemaphoreSlim(initialCount: 1, maxCount: 1);
                requestLocks.Add(request, newLock);
                return newLock;
            }
        }

        /// <summary>
        /// Locks the task so only one thread can access it at a time.
        /// </summary>
        /// <typeparam name="T">The type of return task.</typeparam>
        /// <param name="semaphore">The pool of resources.</param>
        /// <param name="action">The task function to be locked.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the task when necessary.</param>
        /// <returns>The task that holds the result of function to be run</returns>
        private static async Task<T> LockAsync<T>(SemaphoreSlim semaphore, Func<Task<T>> action, CancellationToken cancellationToken)
        {
            // The wait happens before try, so Release runs only after a successful wait. Releasing
            // an unacquired count-1 semaphore would throw SemaphoreFullException.
            await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                return await action().ConfigureAwait(false);
            }
            finally
            {
                // Released even when the action throws, so later callers for the same name are not
                // blocked forever.
                semaphore.Release();
            }
        }
    }
}
