using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// Thrown when the product's configuration is missing, invalid or can't be saved.
    /// </summary>
    public class ProductConfigurationException : Exception
    {
        public ProductConfigurationException(string message)
            : base(message)
        {
        }

        public ProductConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
