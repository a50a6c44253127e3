/*
 * Writes each enabled log entry as one text line, "[timestamp] [level] category: message",
 * followed by the exception on new lines when there is one. Each line goes to a console writer
 * that the provider picks by the entry's level. The level check, formatting and writer lookup all
 * run inside Log on the calling thread.
 */
using System;
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace ElvaVio.Common
{
    internal class ConsoleLogger : Microsoft.Extensions.Logging.ILogger
    {
        private readonly string categoryName;
        /// <summary>
        /// Entries below this level are dropped by IsEnabled. Entries at this level or higher pass.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.LogLevel minimumLevel;
        private readonly IConsoleWriterProvider consoleWriterProvider;

        public ConsoleLogger(string categoryName, Microsoft.Extensions.Logging.LogLevel minimumLevel, IConsoleWriterProvider consoleWriterProvider)
        {
            this.categoryName = Throw.IfNull(categoryName, nameof(categoryName));
            this.minimumLevel = minimumLevel;
            this.consoleWriterProvider = Throw.IfNull(consoleWriterProvider, nameof(consoleWriterProvider));
        }

        /// <summary>
        /// Scopes are not tracked: callers get null, and nothing from the scope appears in the
        /// output.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
        {
            return logLevel >= this.minimumLevel;
        }

        public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception exception,
            Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            // Format the log message
            string formattedMessage = formatter(state, exception);

            var formattedLogLevel = LogLevelExtensions.ToLogLevelString(logLevel.ToLogLevel());
            // The category "Default" is left out of the line, giving "[level]: text". Any other
            // category gets a leading space, giving for example "[level] Orders: text".
            var formattedCategoryName = categoryName == "Default" ? string.Empty : " " + categoryName;
            // Uses local time to the millisecond, formatted with the invariant culture so digits
            // and separators don't change with the machine's locale.
            var currentTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            string message = $"[{currentTimestamp}] [{formattedLogLevel}]{formattedCategoryName}: {formattedMessage}";

            if (exception != null)
            {
                message += $"{Environment.NewLine}{exception}"; // Include exception if present
            }

            var elvaVioLogLevel = logLevel.ToLogLevel();
            IConsoleWriter consoleWriter = this.consoleWriterProvider.GetConsoleWriter(elvaVioLogLevel);

            consoleWriter.Write(message);
        }
    }
}
