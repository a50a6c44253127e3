namespace ElvaVio.Planning.Client
{
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents a WebRequestExecutor.
    /// </summary>
    public interface IWebRequestExecutor
    {
        /// <summary>
        /// Sends the specified request using HTTP protocol and returns the response.
        /// </summary>
        /// <param name="request">The request HttpRequestMessage. May not be null.</param>
        /// <param name="cancellationToken">Propagates notification that operations should be cancelled.</param>
        /// <returns>The response HttpResponseMessage.</returns>
        Task<HttpResponseMessage> GetResponseAsync(HttpRequestMessage request, CancellationToken cancellationToken);
    }
}
