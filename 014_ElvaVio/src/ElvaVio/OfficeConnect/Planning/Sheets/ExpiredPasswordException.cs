namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;

    /// <summary>
    /// <see cref="Exception"/> thrown when a user has an expired password.
    /// </summary>
    public class ExpiredPasswordException : CredentialValidationException
    {
        /// <summary>
        /// Creates a new instance of <see cref="ExpiredPasswordException"/>.
        /// </summary>
        public ExpiredPasswordException()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="ExpiredPasswordException"/> with a specific exception message.
        /// </summary>
        /// <param name="message">Exception's message.</param>
        public ExpiredPasswordException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="ExpiredPasswordException"/> with a specific exception message and inner exception.
        /// </summary>
        /// <param name="message">Exception's message.</param>
        /// <param name="innerException">Exception's inner exception.</param>
        public ExpiredPasswordException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
