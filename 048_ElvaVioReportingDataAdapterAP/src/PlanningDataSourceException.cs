namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    using ElvaVio.Planning.Client;

    /// <summary>
    /// A planning specific <see cref="DataSourceException" />.
    /// </summary>
    public class PlanningDataSourceException : DataSourceException
    {
        /// <summary>
        /// The underlying details
        /// </summary>
        private readonly string details;

        /// <summary>
        /// Gets an optional string with detail information. This is usually used to propagate the messages from a system call.
        /// </summary>
        /// <value>
        /// The details.
        /// </value>
        protected override string Details => this.details;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningDataSourceException"/> class.
        /// </summary>
        /// <param name="response">An <see cref="XmlResponse"/> object causing the exception.</param>
        /// <exception cref="System.ArgumentNullException">response</exception>
        public PlanningDataSourceException(XmlResponse response)
            : base(ExtractMessages(response))
        {
            // By this point the base constructor has already run with an empty message.
            // ExtractMessages tolerates null so that this check, rather than a
            // NullReferenceException, is what the caller sees.
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceException" /> class.
        /// </summary>
        public PlanningDataSourceException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceException" /> class with a specified error message.
        /// </summary>
        /// <param name="message">A <see cref="T:System.String" /> that describes the error.</param>
        public PlanningDataSourceException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceException" /> class with a specified error message and inner exception.
        /// </summary>
        /// <param name="message">A <see cref="T:System.String" /> that describes the error.</param>
        /// <param name="inner">The inner.</param>
        public PlanningDataSourceException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceException" /> class with a specified error message and human readable instruction.
        /// </summary>
        /// <param name="message">Error message describing the exception.</param>
        /// <param name="details">Human readable instructions describing the exception.</param>
        /// <param name="inner">Root exception that triggered this exception to to be thrown.</param>
        public PlanningDataSourceException(string message, string details, Exception inner)
            : base(message, inner)
        {
            // Only this constructor sets details; every other constructor leaves Details null.
            this.details = details;
        }

        /// <summary>
        /// Extracts the messages of a response to a string.
        /// </summary>
        /// <param name="response">A Response object of which the messages are to be concatenated.</param>
        /// <returns>String of all the messages appended together.</returns>
        protected static string ExtractMessages(XmlResponse response)
        {
            // Returning empty instead of throwing lets the public constructor pass a null response
            // to its base call and still reach its own ArgumentNullException.
            if (response == null)
            {
                return string.Empty;
            }

            return ExtractMessages(response.Messages);
        }

        /// <summary>
        /// Extracts the messages to a string.
        /// </summary>
        /// <param name="messages">The messages.</param>
        /// <returns>String of all the messages appended together.</returns>
        protected static string ExtractMessages(IEnumerable<Message> messages)
        {
            // Each message becomes one line that ends with Environment.NewLine, including the
            // last. For example, keys A and B with texts x and y give "Message Key: A Description:
            // x" and "Message Key: B Description: y". An empty sequence yields an empty string.
            // The invariant culture keeps the format independent of the thread culture.
            StringBuilder messageBuilder = messages.Aggregate(
                new StringBuilder(),
                (sb, m) =>
                    sb.AppendFormat(CultureInfo.InvariantCulture, "Message Key: {0} Description: {1}{2}", m.Key, m.Text, Environment.NewLine));
            return messageBuilder.ToString();
        }
    }
}
