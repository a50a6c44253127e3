using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// Instances of this interface are used to log messages to a journal.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Tests whether logging is enabled for this level, or higher. Implementers must guarantee that this
        /// returns true for Fatal.
        /// </summary>
        /// <param name="level">The journal level to test.</param>
        /// <returns>True if logging is allowed, else false if logging is disabled.</returns>
        bool IsEnabled(LogLevel level);

        /// <summary>
        /// Writes a message and exception information to the journal.
        /// </summary>
        /// <param name="level">The journal level for this message.</param>
        /// <param name="exception">The exception to write.</param>
        /// <param name="message">The message to write. Content will appear before exception. Above this line.
        /// </param>
        /// <remarks>
        /// This function provides special support for C#'s exception filter feature 
        /// (see http://blogs.msdn.com/b/vancem/archive/2006/03/13/550529.aspx). In
        /// particular, if a write call is issued and the level is Fatal, then (and only then) the logger searches
        /// the stack for the most recent exception filter so the logger can call it to dump the current exception
        /// state. That allows full dump analysis at the watson stage of second-change exception handling.
        /// </remarks>
        void Write(LogLevel level, Exception exception, string message);

        /// <summary>
        /// Writes a message to the journal.
        /// </summary>
        /// <param name="level">The journal level for this message.</param>
        /// <param name="content">The message to write.</param>
        void Write(LogLevel level, string content);

        /// <summary>
        /// Writes a message to the journal.
        /// </summary>
        /// <param name="level">The journal level for this message.</param>
        /// <param name="format">The message format string.</param>
        /// <param name="arguments">The arguments to be used in the format string.</param>
        void Write(LogLevel level, string format, object[] arguments);
    }
}
