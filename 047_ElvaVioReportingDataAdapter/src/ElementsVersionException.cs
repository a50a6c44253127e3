using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Raised when the elements of a request belong to another version of the data source elements.
    /// </summary>
    [Serializable]
    public class ElementsVersionException : DataAdapterException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementsVersionException"/> class.
        /// </summary>
        public ElementsVersionException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementsVersionException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public ElementsVersionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementsVersionException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public ElementsVersionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
