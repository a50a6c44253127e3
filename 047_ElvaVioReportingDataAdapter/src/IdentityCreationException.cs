using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Raised when a data adapter fails to create an identity from its XML form.
    /// </summary>
    [Serializable]
    public class IdentityCreationException : DataAdapterException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityCreationException"/> class.
        /// </summary>
        public IdentityCreationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityCreationException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public IdentityCreationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityCreationException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public IdentityCreationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
