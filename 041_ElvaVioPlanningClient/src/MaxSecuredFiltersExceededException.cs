using System;


namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// The exception that is thrown when the max secured filters is exceeded.
    /// </summary>
    public class MaxSecuredFiltersExceededException : PlanningClientException
    {
        /// <summary>
        /// Internal, so code outside this assembly cannot name it; callers see it only as
        /// MessageKey when it is passed in as the key. Unlike the other keys shown, it is camelCase
        /// rather than hyphenated.
        /// </summary>
        internal const string ErrorKey = "maxSecuredDimFilterCombinationsReached";

        /// <summary>
        /// Creates the exception
        /// </summary>
        public MaxSecuredFiltersExceededException() : base() { }
        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="messageKey">The message key</param>
        public MaxSecuredFiltersExceededException(string messageKey) : base(messageKey) { }
        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="messageKey">The message key</param>
        public MaxSecuredFiltersExceededException(string message, string messageKey) : base(message, messageKey) { }
        /// <summary>
        /// Creates the exception
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="inner">The inner exception</param>
        public MaxSecuredFiltersExceededException(string message, Exception inner) : base(message, inner) { }
    }
}
