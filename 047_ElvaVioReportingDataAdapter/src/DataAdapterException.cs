using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// The base of the exceptions raised by data adapters and the types that load them.
    /// </summary>
    [Serializable]
    public class DataAdapterException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterException"/> class.
        /// </summary>
        public DataAdapterException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public DataAdapterException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public DataAdapterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
