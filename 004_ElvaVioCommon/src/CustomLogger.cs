/*
 * Adapts the library's own logger interface onto a Microsoft logger, converting each ElvaVio level
 * before forwarding the call.
 */
using System;
using Microsoft.Extensions.Logging;

namespace ElvaVio.Common
{
    internal class CustomLogger : ILogger
    {
        private readonly Microsoft.Extensions.Logging.ILogger logger;
        private const string MessageTemplate = "{Message}";

        public CustomLogger(Microsoft.Extensions.Logging.ILogger logger)
        {
            this.logger = logger;
        }

        public bool IsEnabled(LogLevel level)
        {
            return this.logger.IsEnabled(level.ToLoggingExtensionsLevel());
        }

        public void Write(LogLevel level, Exception exception, string message)
        {
            this.logger.Log(level.ToLoggingExtensionsLevel(), exception, message);
        }

        /// <summary>
        /// The content is passed as the argument of a fixed "{Message}" template. Braces inside it,
        /// such as "{id}", are printed as-is rather than read as placeholders.
        /// </summary>
        public void Write(LogLevel level, string content)
        {
            this.logger.Log(level.ToLoggingExtensionsLevel(), CustomLogger.MessageTemplate, content);
        }

        /// <summary>
        /// Here format is itself the template, and its placeholders are filled from arguments in
        /// order.
        /// </summary>
        public void Write(LogLevel level, string format, object[] arguments)
        {
            this.logger.Log(level.ToLoggingExtensionsLevel(), format, arguments);
        }
    }
}
