using System;


namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The exception that is thrown when the user can't be modify planning information.
    /// </summary>
    public class PlanningAuthorizationException : PlanningClientException
    {
        /// <summary>
        /// Internal, so outside code cannot name it and must compare MessageKey with the literal
        /// text. It follows the authentication key's pattern, and the two keys differ only in that
        /// one word.
        /// </summary>
        internal const string ErrorKey = "error-authorization-failure";

        /// <summary>
        /// Creates the exception
        /// </summary>
        public PlanningAuthorizationException() : base() { }
        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="messageKey">The message key</param>
        public PlanningAuthorizationException(string messageKey) : base(messageKey) { }
        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="messageKey">The message key</param>
        public PlanningAuthorizationException(string message, string messageKey) : base(message, messageKey) { }
        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="inner">The inner exception</param>
        public PlanningAuthorizationException(string message, Exception inner) : base(message, inner) { }
    }
}
