using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Represents a data source where the responses are served by the underlying <see cref="IDataProvider"/>. Requests 
    /// are made to the Planning instance using the underlying data provider.
    /// </summary>
    public class PlanningClientDataSource : IDataSource
    {
        /// <summary>
        /// Every request is delegated to this provider. The constructors never leave it null.
        /// </summary>
        private readonly IDataProvider dataProvider;

        /// <summary>
        /// See <see cref="IDataSource.SourceType"/>.
        /// </summary>
        public DataSourceType SourceType => DataSourceType.Main;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningClientDataSource"/> class.
        /// </summary>
        /// <param name="uri">The services URI for the backend instance that is hosting the Planning instance.</param>
        /// <param name="credential">An object that represents the login credentials for the backend system hosting the 
        /// Planning instance.</param>
        /// <param name="requestCustomization">Allows to customize the request outside of the default settings.</param>
        /// <param name="httpClientFactory">Factory to retrieve HTTP client instances.</param>
        public PlanningClientDataSource(Uri uri, ICredential credential, IRequestCustomization requestCustomization, IHttpClientFactory httpClientFactory) :
            this(new PlanningClient(uri, credential, requestCustomization, httpClientFactory))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningClientDataSource" /> class.
        /// </summary>
        /// <param name="uri">The services URI for the backend instance that is hosting the Planning instance.</param>
        /// <param name="credential">An object that represents the login credentials for the backend system hosting the
        /// Planning instance.</param>
        /// <param name="requestCustomization">Allows to customize the request outside of the default settings.</param>
        /// <param name="overrideTimeout">Overrides the default client timeout value when creating <see cref="HttpClient"/>
        /// to send a Planning API request.</param>
        /// <param name="instanceInfo">The Planning instance the requests are made to.</param>
        /// <param name="httpClientFactory">Factory to retrieve HTTP client instances.</param>
        public PlanningClientDataSource(Uri uri, ICredential credential, IRequestCustomization requestCustomization, int overrideTimeout, InstanceInfo instanceInfo, IHttpClientFactory httpClientFactory) :
            this(new PlanningClient(uri, credential, requestCustomization, overrideTimeout, instanceInfo, httpClientFactory))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningClientDataSource"/> class with the specified planning 
        /// data provider.
        /// </summary>
        /// <param name="dataProvider">The underlying <see cref="IDataProvider"/> that serves the responses.</param>
        public PlanningClientDataSource(IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
        }

        /// <summary>
        /// Returns a response of the specified type for the provided request by submitting a request to the Planning 
        /// instance.
        /// </summary>
        /// <typeparam name="TResponse">The type of the response that is served for a specific API call.</typeparam>
        /// <typeparam name="TRequest">The type of the request that is being processed.</typeparam>
        /// <param name="request">The request to process.</param>
        /// <returns>The response from the planning instance.</returns>
        public TResponse GetResponse<TResponse, TRequest>(TRequest request) where TResponse : Response where TRequest : Request<TResponse> =>
            dataProvider.Submit(request ?? throw new ArgumentNullException(nameof(request)));

        /// <summary>
        /// Returns a response as an asynchronous operation of the specified type for the provided request by 
        /// submitting an asynchronous request to the Planning instance.
        /// </summary>
        /// <typeparam name="TResponse">The type of the response that is served for a specific API call. /// </typeparam>
        /// <typeparam name="TRequest">The type of the request that is being processed.</typeparam>
        /// <param name="request">The request to process.</param>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the task.</param>
        /// <returns>A task object that represents the response for the API call.</returns>
        public async Task<TResponse> GetResponseAsync<TResponse, TRequest>(TRequest request, CancellationToken cancellationToken)
            where TResponse : Response
            where TRequest : Request<TResponse>
        {
            // A null request throws before anything is sent. ConfigureAwait(false) keeps the
            // continuation off the caller's context. Callers up the chain block on Result, which
            // could otherwise deadlock under a single-threaded context.
            return await dataProvider
                .SubmitAsync(request ?? throw new ArgumentNullException(nameof(request)), cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// See <see cref="IDataSource.GetSequences"/>.
        /// </summary>
        public SequenceResult GetSequences()
        {
            // A new SequencesRequest is sent on every call. Nothing in this class keeps the
            // result.
            IEnumerable<ModelElement> entities = dataProvider.Submit(new SequencesRequest())?.ModelElements;
            // LastUpdated is the UTC time of this call, not a time reported by the instance.
            // Select is deferred, so each enumeration of SequenceItems re-projects the fetched
            // elements without sending the request again.
            return new SequenceResult(entities.Select(e => new SequenceItem(e.EntityType, e.Id, e.SequenceNumber)), DateTime.UtcNow);
        }
    }
}
