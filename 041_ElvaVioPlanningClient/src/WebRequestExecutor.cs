namespace ElvaVio.Planning.Client
{
    using System;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Sends requests with the given <see cref="HttpClient"/>.
    /// </summary>
    public class WebRequestExecutor : IWebRequestExecutor
    {
        private readonly HttpClient httpClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebRequestExecutor"/> class.
        /// </summary>
        /// <param name="httpClient">The client that sends the requests. May not be null.</param>
        public WebRequestExecutor(HttpClient httpClient)
        {
            this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>
        /// Sends the specified request using HTTP protocol and returns the response.
        /// </summary>
        /// <param name="request">The request HttpRequestMessage. May not be null.</param>
        /// <param name="cancellationToken">Propagates notification that operations should be cancelled.</param>
        /// <returns>The response HttpResponseMessage.</returns>
        public Task<HttpResponseMessage> GetResponseAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            return this.httpClient.SendAsync(request, cancellationToken);
        }
    }
}
