/*
 * Exception type whose constructors pass an optional message and inner exception straight to
 * System.Exception, adding no state of its own.
 */
#nullable enable

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public class ApplicationClientException : System.Exception
    {
        public ApplicationClientException()
        {
        }

        public ApplicationClientException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so a wrapped lower-level failure stays
        /// reachable.
        /// </summary>
        public ApplicationClientException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }

}
