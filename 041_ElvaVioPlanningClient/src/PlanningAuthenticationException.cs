using System;


namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The exception that is thrown when the user can't be authenticated.
    /// </summary>
    public class PlanningAuthenticationException : PlanningClientException
    {
        /// <summary>
        /// Internal like the other error keys, so a caller meets this text only as the MessageKey
        /// of an exception built with it.
        /// </summary>
        internal const string ErrorKey = "error-authentication-failure";
        /// <summary>
        /// A second key on the same type, so callers must check MessageKey, not the exception type,
        /// to tell invalid credentials apart from other failures.
        /// </summary>
        internal const string InvalidCredentialsErrorKey = "invalid-credentials";

        /// <summary>
        /// Creates the exception
        /// </summary>
        public PlanningAuthenticationException() : base() { }
        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="messageKey">The message key</param>
        public PlanningAuthenticationException(string messageKey) : base(messageKey) { }
        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="messageKey">The message key</param>
        public PlanningAuthenticationException(string message, string messageKey) : base(message, messageKey) { }
        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="inner">The inner exception</param>
        public PlanningAuthenticationException(string message, Exception inner) : base(message, inner) { }
    }
}
