using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Raised when the data adapter session has been idle for longer than the instance session timeout.
    /// </summary>
    [Serializable]
    public class SessionTimeoutException : DataAdapterException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionTimeoutException"/> class.
        /// </summary>
        public SessionTimeoutException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionTimeoutException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public SessionTimeoutException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionTimeoutException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public SessionTimeoutException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
