namespace ElvaVio.Common
{
    /// <summary>
    /// Converts between this library's <see cref="LogLevel"/> and the
    /// Microsoft.Extensions.Logging scale, and names levels for log output.
    /// </summary>
    public static class LogLevelExtensions
    {
        /// <summary>
        /// Verbose has no counterpart of its own and maps to Debug; Off maps to None.
        /// </summary>
        public static Microsoft.Extensions.Logging.LogLevel ToLoggingExtensionsLevel(this LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Trace:
                    return Microsoft.Extensions.Logging.LogLevel.Trace;
                case LogLevel.Debug:
                case LogLevel.Verbose:
                    return Microsoft.Extensions.Logging.LogLevel.Debug;
                case LogLevel.Information:
                    return Microsoft.Extensions.Logging.LogLevel.Information;
                case LogLevel.Warning:
                    return Microsoft.Extensions.Logging.LogLevel.Warning;
                case LogLevel.Error:
                    return Microsoft.Extensions.Logging.LogLevel.Error;
                case LogLevel.Critical:
                    return Microsoft.Extensions.Logging.LogLevel.Critical;
                default:
                    return Microsoft.Extensions.Logging.LogLevel.None;
            }
        }

        /// <summary>
        /// None maps to Off.
        /// </summary>
        public static LogLevel ToLogLevel(this Microsoft.Extensions.Logging.LogLevel level)
        {
            switch (level)
            {
                case Microsoft.Extensions.Logging.LogLevel.Trace:
                    return LogLevel.Trace;
                case Microsoft.Extensions.Logging.LogLevel.Debug:
                    return LogLevel.Debug;
                case Microsoft.Extensions.Logging.LogLevel.Information:
                    return LogLevel.Information;
                case Microsoft.Extensions.Logging.LogLevel.Warning:
                    return LogLevel.Warning;
                case Microsoft.Extensions.Logging.LogLevel.Error:
                    return LogLevel.Error;
                case Microsoft.Extensions.Logging.LogLevel.Critical:
                    return LogLevel.Critical;
                default:
                    return LogLevel.Off;
            }
        }

        /// <summary>
        /// The short name written in front of each log entry, e.g. "Info".
        /// </summary>
        public static string ToLogLevelString(this LogLevel level)
        {
            return level == LogLevel.Information ? "Info" : level.ToString();
        }
    }
}
