using System.Diagnostics;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Writes the trace entries of the <see cref="Logger"/> to the Windows event log, under an event source
    /// and a category.
    /// </summary>
    internal sealed class EventLogTraceListener : TraceListener
    {
        private const ushort ErrorType = 0x0001;
        private const ushort WarningType = 0x0002;
        private const ushort InformationType = 0x0004;

        private readonly SafeEventLogHandle eventLogHandle;
        private readonly ushort category;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventLogTraceListener"/> class.
        /// </summary>
        /// <param name="eventLogHandle">The registered event source.</param>
        /// <param name="category">The event category of every entry.</param>
        public EventLogTraceListener(SafeEventLogHandle eventLogHandle, short category)
        {
            this.eventLogHandle = eventLogHandle;
            this.category = (ushort)category;
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            this.WriteEntry(eventType, id, message);
        }

        public override void Write(string message)
        {
            this.WriteEntry(TraceEventType.Information, 0, message);
        }

        public override void WriteLine(string message)
        {
            this.WriteEntry(TraceEventType.Information, 0, message);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.eventLogHandle.Dispose();
            }

            base.Dispose(disposing);
        }

        private void WriteEntry(TraceEventType eventType, int id, string message)
        {
            ushort type;
            switch (eventType.ToLogLevel())
            {
                case LogLevel.Critical:
                case LogLevel.Error:
                    type = ErrorType;
                    break;

                case LogLevel.Warning:
                    type = WarningType;
                    break;

                default:
                    type = InformationType;
                    break;
            }

            NativeMethods.ReportEvent(this.eventLogHandle, type, this.category, (uint)id, System.IntPtr.Zero, 1, 0, new[] { message ?? string.Empty }, null);
        }
    }
}
