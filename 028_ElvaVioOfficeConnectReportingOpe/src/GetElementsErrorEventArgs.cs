using System;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Class to hold the arguments returned from the get element error operation.
    /// </summary>
    /// <seealso cref="EventArgs" />
    public class GetElementsErrorEventArgs : EventArgs
    {
        /// <summary>
        /// The exception that occurred when attempting to retrieve the element hierarchy.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// The DataInstance for the error.
        /// </summary>
        public DataInstance DataInstance { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetElementsErrorEventArgs"/> class.
        /// </summary>
        /// <param name="dataInstance">DataInstance of the operation throwing the error.</param>
        /// <param name="exception">The exception the operation threw.</param>
        /// <exception cref="ArgumentNullException"/>
        public GetElementsErrorEventArgs(DataInstance dataInstance, Exception exception)
        {
            // The data instance is checked first, so when both arguments are null the exception
            // names dataInstance.
            DataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            // Handlers can rely on Exception never being null, since an error event without a
            // cause is refused here.
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        }
    }
}
