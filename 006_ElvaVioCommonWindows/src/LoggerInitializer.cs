using System;
using System.Diagnostics;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Sets up the <see cref="Logger"/>: its trace level, and an event log listener for the event source
    /// and category of the product. Initializing again replaces the listener of the previous call.
    /// </summary>
    public static class LoggerInitializer
    {
        private static EventLogTraceListener eventLogListener;

        /// <summary>
        /// Initializes the logger with the information trace level.
        /// </summary>
        /// <param name="logSource">The event source that the entries are written under.</param>
        /// <param name="eventLogCategory">The event category of the product.</param>
        public static void Initialize(string logSource, short eventLogCategory)
        {
            Initialize(logSource, eventLogCategory, null);
        }

        /// <summary>
        /// Initializes the logger.
        /// </summary>
        /// <param name="logSource">The event source that the entries are written under.</param>
        /// <param name="eventLogCategory">The event category of the product.</param>
        /// <param name="traceLevel">The name of the lowest level written, e.g. "Verbose"; null or an unknown name means "Information".</param>
        public static void Initialize(string logSource, short eventLogCategory, string traceLevel)
        {
            Throw.IfNullOrEmpty(logSource, nameof(logSource));

            if (string.IsNullOrEmpty(traceLevel) || !Enum.TryParse(traceLevel, true, out SourceLevels level))
            {
                level = SourceLevels.Information;
            }

            Logger.SetTraceLevel(level);

            lock (Trace.Listeners)
            {
                if (eventLogListener != null)
                {
                    Trace.Listeners.Remove(eventLogListener);
                    eventLogListener.Dispose();
                    eventLogListener = null;
                }

                SafeEventLogHandle handle;
                try
                {
                    handle = SafeEventLogHandle.RegisterEventSource(logSource);
                }
                catch (DllNotFoundException)
                {
                    // No Windows event log on this system.
                    return;
                }

                if (handle.IsInvalid)
                {
                    handle.Dispose();
                    return;
                }

                eventLogListener = new EventLogTraceListener(handle, eventLogCategory);
                Trace.Listeners.Add(eventLogListener);
            }
        }
    }
}
