using System;


namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The exception that is thrown for version-specific issues.
    /// </summary>
    public class PlanningVersionException : PlanningClientException
    {
        /// <summary>
        /// The message key that represents an attempt to access a property on a Planning.WebService
        /// that did not exist until a later version.
        /// </summary>
        public const string IllegalApiVersionKey = "illegal-api-version";


        /// <summary>
        /// Creates the exception
        /// </summary>
        public PlanningVersionException() : base() { }

        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="messageKey">The message key</param>
        public PlanningVersionException(string messageKey) : base(messageKey) { }

        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="inner">The inner exception</param>
        public PlanningVersionException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="messageKey">The message key</param>
        public PlanningVersionException(string message, string messageKey) : base(message, messageKey) { }
    }
}
