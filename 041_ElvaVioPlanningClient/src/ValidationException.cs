using System;

namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Thrown when a request is not fit to be sent, such as a report whose axes or tiers break the
    /// service's rules.
    /// </summary>
    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException()
        {
        }

        public ValidationException(string message)
            : base(message)
        {
        }

        public ValidationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ValidationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
