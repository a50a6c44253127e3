/*
 * Event argument types for a get-elements operation that was canceled or failed. Both carry the
 * data instance involved, and the error type also carries the exception.
 */
using System;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services
{

    public class GetElementsCanceledEventArgs : EventArgs
    {
        public DataInstance DataInstance { get; }

        public GetElementsCanceledEventArgs(DataInstance dataInstance)
        {
            DataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
        }
    }

    public class GetElementsErrorEventArgs : EventArgs
    {
        public Exception Exception { get; }
        public DataInstance DataInstance { get; }

        /// <summary>
        /// Both arguments are required and the properties are get-only, so handlers always receive
        /// non-null values.
        /// </summary>
        public GetElementsErrorEventArgs(DataInstance dataInstance, Exception exception)
        {
            DataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        }
    }
}
