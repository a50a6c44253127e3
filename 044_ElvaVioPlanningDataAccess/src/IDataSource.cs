using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Defines the methods that all data sources would implement. A data source is identified as the source from 
    /// where the data for a request could be retrieved.
    /// </summary>
    public interface IDataSource
    {
        /// <summary>
        /// Gets a value indicating whether the source is temporary or the Main.
        /// </summary>
        DataSourceType SourceType { get; }

        /// <summary>
        /// Retrieves the sequences of where entities would be located in various views in a planning application.
        /// </summary>
        /// <returns>The <see cref="SequenceResult" /> object representing the dimension segment hierarchy.</returns>
        SequenceResult GetSequences();

        /// <summary>
        /// Returns a response of TResponse type for a request of TRequest type by processing the request synchronously.
        /// </summary>
        /// <typeparam name="TResponse">The type of the response that is served for a specific API call.</typeparam>
        /// <typeparam name="TRequest">The type of the request that is being processed.</typeparam>
        /// <param name="request">The request to be processed.</param>
        /// <returns>Returns a response from the defined source.</returns>
        TResponse GetResponse<TResponse, TRequest>(TRequest request)
            where TResponse : Response
            where TRequest : Request<TResponse>;

        /// <summary>
        /// Returns a response of TResponse type for a request of TRequest type by processing the request asynchronously.
        /// </summary>
        /// <typeparam name="TResponse">The type of the response that is served for a specific API call.</typeparam>
        /// <typeparam name="TRequest">The type of the request that is being processed.</typeparam>
        /// <param name="request">The request to be processed.</param>
        /// <param name="cancellationToken">The cancellation token to cancel the task.</param>
        /// <returns>Returns a response from the defined source.</returns>
        Task<TResponse> GetResponseAsync<TResponse, TRequest>(TRequest request, CancellationToken cancellationToken)
            where TResponse : Response
            where TRequest : Request<TResponse>;
    }
}
