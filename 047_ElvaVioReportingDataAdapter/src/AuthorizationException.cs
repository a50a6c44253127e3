using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Raised when the data source knows the user but refuses the requested access.
    /// </summary>
    [Serializable]
    public class AuthorizationException : DataAdapterException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationException"/> class.
        /// </summary>
        public AuthorizationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public AuthorizationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public AuthorizationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
