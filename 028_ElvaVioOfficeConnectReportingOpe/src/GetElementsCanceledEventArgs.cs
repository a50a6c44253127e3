using System;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Class to hold the arguments returned for canceling the requesting the get elements operation.
    /// </summary>
    /// <seealso cref="EventArgs" />
    public class GetElementsCanceledEventArgs : EventArgs
    {
        /// <summary>
        /// The data instance for the canceled request.
        /// </summary>
        public DataInstance DataInstance { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetElementsCanceledEventArgs"/> class.
        /// </summary>
        /// <param name="dataInstance">DataInstance of the operation being canceled.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public GetElementsCanceledEventArgs(DataInstance dataInstance)
        {
            // A canceled request must still say which data instance it belonged to, so handlers
            // can match it; null is rejected at construction.
            DataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
        }
    }
}
