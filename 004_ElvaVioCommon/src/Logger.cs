using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace ElvaVio.Common
{
    /// <summary>
    /// The application's log. Entries go to every listener in <see cref="Trace.Listeners"/>, with
    /// their <see cref="TraceEventType"/>, as long as the trace level lets them through, and to the
    /// logger set up with <see cref="Configure"/>, as long as its own level lets them through.
    /// </summary>
    public static class Logger
    {
        private const string SourceName = "ElvaVio";

        /// <summary>
        /// The category of the configured logger; console output leaves this name out.
        /// </summary>
        internal const string CategoryName = "Default";

        private static readonly SourceSwitch TraceSwitch = new SourceSwitch(SourceName) { Level = SourceLevels.Information };

        private static ILoggerFactory loggerFactory;
        private static ILogger configuredLogger;

        /// <summary>
        /// True when verbose entries are written.
        /// </summary>
        public static bool IsVerbose => TraceSwitch.ShouldTrace(TraceEventType.Verbose);

        /// <summary>
        /// Sets the lowest level written to the trace listeners.
        /// </summary>
        public static void SetTraceLevel(SourceLevels level)
        {
            TraceSwitch.Level = level;
        }

        /// <summary>
        /// Sends entries, from now on, also to the loggers that <paramref name="configuration"/>
        /// sets up (e.g. a data source's log service), in place of those of an earlier call; null
        /// stops that.
        /// </summary>
        public static void Configure(ILoggerConfiguration configuration)
        {
            ILoggerFactory factory = CreateLoggerFactory(configuration);
            ILoggerFactory previous = Interlocked.Exchange(ref loggerFactory, factory);
            configuredLogger = factory == null ? null : new CustomLogger(factory.CreateLogger(CategoryName));
            previous?.Dispose();
        }

        public static void Write(LogLevel level, string format, params object[] arguments)
        {
            WriteCore(level, null, Format(format, arguments));
        }

        public static void WriteIf(bool condition, TraceEventType eventType, string message)
        {
            if (condition)
            {
                WriteCore(ToLogLevel(eventType), null, message);
            }
        }

        public static void WriteVerbose(string message)
        {
            WriteCore(LogLevel.Verbose, null, message);
        }

        public static void WriteVerbose(string format, params object[] arguments)
        {
            WriteCore(LogLevel.Verbose, null, Format(format, arguments));
        }

        public static void WriteInformation(string message)
        {
            WriteCore(LogLevel.Information, null, message);
        }

        public static void WriteInformation(string format, params object[] arguments)
        {
            WriteCore(LogLevel.Information, null, Format(format, arguments));
        }

        public static void WriteWarning(string message)
        {
            WriteCore(LogLevel.Warning, null, message);
        }

        public static void WriteWarning(string format, params object[] arguments)
        {
            WriteCore(LogLevel.Warning, null, Format(format, arguments));
        }

        public static void WriteError(string message)
        {
            WriteCore(LogLevel.Error, null, message);
        }

        public static void WriteError(string format, params object[] arguments)
        {
            WriteCore(LogLevel.Error, null, Format(format, arguments));
        }

        /// <summary>
        /// Writes the exception, with its stack trace, as an error.
        /// </summary>
        public static void LogException(Exception ex)
        {
            LogException(ex, null);
        }

        /// <summary>
        /// Writes the message followed by the exception, with its stack trace, as an error.
        /// </summary>
        public static void LogException(Exception ex, string message)
        {
            WriteCore(LogLevel.Error, ex, message);
        }

        public static void LogExceptionWarning(Exception ex, string message)
        {
            WriteCore(LogLevel.Warning, ex, message);
        }

        public static void LogExceptionVerbose(Exception ex, string message)
        {
            WriteCore(LogLevel.Verbose, ex, message);
        }

        /// <summary>
        /// Builds a factory holding the loggers of <paramref name="configuration"/>; each of them
        /// applies its own minimum level, so the factory lets every level through.
        /// </summary>
        internal static ILoggerFactory CreateLoggerFactory(ILoggerConfiguration configuration)
        {
            return configuration == null
                ? null
                : LoggerFactory.Create(builder =>
                {
                    builder.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Trace);
                    configuration.ApplyConfiguration(builder);
                });
        }

        private static void WriteCore(LogLevel level, Exception exception, string message)
        {
            TraceEvent(ToTraceEventType(level), FormatException(exception, message));

            ILogger logger = configuredLogger;
            if (logger != null && logger.IsEnabled(level))
            {
                if (exception == null)
                {
                    logger.Write(level, message);
                }
                else
                {
                    logger.Write(level, exception, message);
                }
            }
        }

        private static void TraceEvent(TraceEventType eventType, string message)
        {
            if (!TraceSwitch.ShouldTrace(eventType))
            {
                return;
            }

            var eventCache = new TraceEventCache();
            lock (Trace.Listeners)
            {
                foreach (TraceListener listener in Trace.Listeners)
                {
                    listener.TraceEvent(eventCache, SourceName, eventType, 0, message);
                    if (Trace.AutoFlush)
                    {
                        listener.Flush();
                    }
                }
            }
        }

        private static string Format(string format, object[] arguments)
        {
            return arguments == null || arguments.Length == 0
                ? format
                : string.Format(CultureInfo.InvariantCulture, format, arguments);
        }

        private static string FormatException(Exception ex, string message)
        {
            if (ex == null)
            {
                return message;
            }

            return string.IsNullOrEmpty(message) ? ex.ToString() : message + Environment.NewLine + ex;
        }

        private static LogLevel ToLogLevel(TraceEventType eventType)
        {
            switch (eventType)
            {
                case TraceEventType.Critical:
                    return LogLevel.Critical;
                case TraceEventType.Error:
                    return LogLevel.Error;
                case TraceEventType.Warning:
                    return LogLevel.Warning;
                case TraceEventType.Information:
                    return LogLevel.Information;
                default:
                    return LogLevel.Verbose;
            }
        }

        private static TraceEventType ToTraceEventType(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Critical:
                    return TraceEventType.Critical;
                case LogLevel.Error:
                    return TraceEventType.Error;
                case LogLevel.Warning:
                    return TraceEventType.Warning;
                case LogLevel.Information:
                    return TraceEventType.Information;
                default:
                    return TraceEventType.Verbose;
            }
        }
    }
}
