using System;
using System.Net.Http;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Exception filter
    /// </summary>
    public static class ExceptionFilter
    {
        /// <summary>
        /// Determines whether the exception is one that can be handled without rethrowing it
        /// </summary>
        /// <param name="exception">Exception</param>
        /// <returns>True, if it is a request, client, cancellation, web or planning client exception; false - otherwise</returns>
        public static bool HandleException(Exception exception)
        {
            // Flatten unwraps nested aggregates so the first real inner exception is tested. Only
            // that first inner exception decides the result; any others in the aggregate are not
            // examined.
            Exception aggregateException = exception is AggregateException ae ? ae.Flatten().InnerException : exception;
            // Any type not in this list, including an aggregate with no inner exception, gives
            // false, so the caller is expected to rethrow it.
            return aggregateException
                       is HttpRequestException
                       || aggregateException is ApiClientException
                       || aggregateException is OperationCanceledException
                       || aggregateException is System.Net.WebException
                       || aggregateException is PlanningClientException;
        }
    }
}
