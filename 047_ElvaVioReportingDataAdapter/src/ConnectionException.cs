using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Raised when the data source can't be reached.
    /// </summary>
    [Serializable]
    public class ConnectionException : DataAdapterException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public ConnectionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public ConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        /// <param name="shouldRetry">Whether the failed operation may be tried again.</param>
        public ConnectionException(string message, Exception innerException, bool shouldRetry)
            : base(message, innerException)
        {
            this.ShouldRetry = shouldRetry;
        }

        /// <summary>
        /// Gets a value indicating whether the failed operation may be tried again.
        /// </summary>
        public bool ShouldRetry { get; }
    }
}
