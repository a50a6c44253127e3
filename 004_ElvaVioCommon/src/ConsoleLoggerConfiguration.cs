/*
 * Registers console logging with a Microsoft logging builder. ApplyConfiguration wraps the stored
 * writer provider and minimum level in a private provider, which hands out one ConsoleLogger per
 * category. The configuration stores its arguments without checking them, so a null writer
 * provider is first rejected when ApplyConfiguration builds the provider.
 */
using Microsoft.Extensions.Logging;

namespace ElvaVio.Common
{
    public class ConsoleLoggerConfiguration : ILoggerConfiguration
    {
        private IConsoleWriterProvider consoleWriterProvider;
        private LogLevel minimumLevel;

        public ConsoleLoggerConfiguration(IConsoleWriterProvider consoleWriterProvider, LogLevel minimumLevel)
        {
            this.consoleWriterProvider = consoleWriterProvider;
            this.minimumLevel = minimumLevel;
        }

        public void ApplyConfiguration(ILoggingBuilder builder)
        {
            var provider = new ConsoleLoggerProvider(this.consoleWriterProvider, this.minimumLevel);
            builder.AddProvider(provider);
        }

        private class ConsoleLoggerProvider : ILoggerProvider
        {
            private readonly IConsoleWriterProvider consoleWriterProvider;
            private readonly LogLevel minimumLevel;

            public ConsoleLoggerProvider(IConsoleWriterProvider consoleWriterProvider, LogLevel minimumLevel)
            {
                this.consoleWriterProvider = Throw.IfNull(consoleWriterProvider, nameof(consoleWriterProvider));
                this.minimumLevel = minimumLevel;
            }

            public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName)
            {
                // The ElvaVio level is converted to the Microsoft scale once per logger. Every
                // logger from this provider shares the same writer provider.
                return new ConsoleLogger(categoryName, this.minimumLevel.ToLoggingExtensionsLevel(), this.consoleWriterProvider);
            }

            /// <summary>
            /// The provider owns nothing, so disposal has no work to do.
            /// </summary>
            public void Dispose() { }
        }
    }
}
