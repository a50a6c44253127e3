using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// Base of the exceptions that the product raises on purpose, so shared handling can tell them
    /// apart from faults.
    /// </summary>
    public class ProductException : Exception
    {
        public ProductException() { }
        public ProductException(string message) : base(message) { }
        public ProductException(string message, Exception inner) : base(message, inner) { }
    }
}
