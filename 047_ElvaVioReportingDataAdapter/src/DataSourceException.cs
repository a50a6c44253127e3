using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Raised when the data source reports an error that is meant to be shown to the user.
    /// </summary>
    [Serializable]
    public class DataSourceException : DataAdapterException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceException"/> class.
        /// </summary>
        public DataSourceException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public DataSourceException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public DataSourceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Gets the details the data source gave beside the message, if any.
        /// </summary>
        protected virtual string Details => null;
    }
}
