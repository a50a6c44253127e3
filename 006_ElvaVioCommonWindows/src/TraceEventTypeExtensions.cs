/*
 * Maps a System.Diagnostics TraceEventType to LogLevel, one severity at a time, for use where
 * trace event types must be logged.
 */
using System.Diagnostics;

namespace ElvaVio.Common.Windows
{
	internal static class TraceEventTypeExtensions
	{
		public static LogLevel ToLogLevel(this TraceEventType entryType)
		{
			LogLevel level;
			switch (entryType)
			{
				case TraceEventType.Critical:
					level = LogLevel.Critical;
					break;

				case TraceEventType.Error:
					level = LogLevel.Error;
					break;

				case TraceEventType.Warning:
					level = LogLevel.Warning;
					break;

				case TraceEventType.Information:
					level = LogLevel.Information;
					break;

				// Verbose is the one case whose target name differs: it becomes Trace.
				case TraceEventType.Verbose:
					level = LogLevel.Trace;
					break;

				// Any other value, such as Start or Stop, falls back to Information.
				default:
					level = LogLevel.Information;
					break;
			}

			return level;
		}
	}
}
