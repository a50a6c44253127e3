using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// Defines behaviour to format a log message.
    /// </summary>
    public interface ILogMessageFormatter
    {
        /// <summary>
        /// Formats the log message.
        /// </summary>
        /// <typeparam name="TState">The type of the state object.</typeparam>
        /// <param name="level">The level.</param>
        /// <param name="state">The state object to format.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="formatter">The formatter.</param>
        /// <returns>The formatted log message.</returns>
        string Format<TState>(LogLevel level, TState state, Exception exception,
            Func<TState, Exception, string> formatter);
    }
}
