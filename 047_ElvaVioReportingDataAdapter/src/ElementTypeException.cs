using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Raised when the element types delivered by a data adapter are not consistent, e.g. two types share one name.
    /// </summary>
    [Serializable]
    public class ElementTypeException : DataAdapterException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementTypeException"/> class.
        /// </summary>
        public ElementTypeException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementTypeException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public ElementTypeException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementTypeException"/> class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public ElementTypeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
