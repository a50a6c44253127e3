using System;


namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The base class for all exceptions thrown by this library. All functions can also throw other exceptions
    /// for errors outside the scope of the planning services (such as ArgumentNullException or FormatException).
    /// </summary>
    public class PlanningClientException : Exception
    {
        /// <summary>
        /// The message key that represents a title for all Office Connect dialog boxes when authentication fails.
        /// </summary>
        public const string OfficeConnectFailedAuthenticationKey = "office-connect-failed-authentication";

        /// <summary>
        /// The message key that represents when no accounts match an attribute check.
        /// </summary>
        public const string NoAccountsMatchAttributesKey = "no-accounts-match-attributes";

        /// <summary>
        /// The message key that represents when no dims match an attribute check.
        /// </summary>
        public const string NoDimsMatchAttributesKey = "no-dims-match-attributes";

        /// <summary>
        /// The message key that represents when no levels match an attribute check.
        /// </summary>
        public const string NoLevelsMatchAttributesKey = "no-levels-match-attributes";

        /// <summary>
        /// The message key that represents when an attempt to modify elements fails because the cached version does not match the server version.
        /// </summary>
        public const string ElementsVersionMismatchKey = "model-version-mismatch";

        /// <summary>
        /// The message key that represents a runtime message text key.
        /// </summary>
        public const string ShowMessageKey = "show-message";

        /// <summary>
        /// The message key that represents an unexpected error from the planning system (which is often accompanied
        /// by a request id)
        /// </summary>
        public const string GenericErrorKey = "500";

        /// <summary>
        /// The message key.
        /// </summary>
        public string MessageKey { get; }

        /// <summary>
        /// Creates the exception with empty message.
        /// </summary>
        public PlanningClientException() : base() { }

        /// <summary>
        /// Creates the exception with empty message.
        /// </summary>
        /// <param name="messageKey">The message key</param>
        public PlanningClientException(string messageKey)
        {
            // A key is required on this path. A null or empty key makes the constructor throw, so
            // the throw site raises an ArgumentException instead of this type.
            if (String.IsNullOrEmpty(messageKey))
            {
                // No parameter name is given, so ParamName stays null.
                throw new ArgumentException("The message key can't be null or empty.");
            }
            // Message keeps the default Exception text, because the key is not used as the
            // message. MessageKey is set only here and in the (message, messageKey) constructor,
            // so the other two constructors leave it null.
            this.MessageKey = messageKey;
        }

        /// <summary>
        /// Creates the exception.
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="messageKey">The message key</param>
        public PlanningClientException(string message, string messageKey) : base(message) {
            // Same check as above. base(message) has already run, but the object is discarded when
            // this throws.
            if (String.IsNullOrEmpty(messageKey))
            {
                throw new ArgumentException("The message key can't be null or empty.");
            }
            this.MessageKey = messageKey;
        }

        /// <summary>
        /// Creates the exception.
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="inner">The inner exception</param>
        public PlanningClientException(string message, Exception inner) : base(message, inner) { }
    }
}
