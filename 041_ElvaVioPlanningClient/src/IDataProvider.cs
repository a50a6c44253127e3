namespace ElvaVio.Planning.Client
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents a data provider.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// Submits the specified request to the service, and returns a <typeparamref name="TResponse"/> instance containing its response.
        /// </summary>
        /// <typeparam name="TResponse">The type of the response.</typeparam>
        /// <param name="request">The request.</param>
        /// <returns>The response.</returns>
        TResponse Submit<TResponse>(Request<TResponse> request) where TResponse : Response;
        
        /// <summary>
        /// Submits the specified request to the service, and returns a <typeparamref name="TResponse"/> instance containing its response.
        /// </summary>
        /// <typeparam name="TResponse">The type of the response.</typeparam>
        /// <param name="request">The request.</param>
        /// <param name="cancellationToken">Propagates notification that operations should be cancelled.</param>
        /// <returns>The task instance.</returns>
        Task<TResponse> SubmitAsync<TResponse>(Request<TResponse> request, CancellationToken cancellationToken) where TResponse : Response;
    }
}
