/*
 * Emits EventSource timing events that mark the start and completion of sheet refresh, submit and
 * change operations. Each public wrapper rejects null properties, then passes the sheet or
 * operation name and a correlation GUID to a private event method that calls WriteEvent with a
 * fixed id. A listener can pair Started and Completed events by CorrelationId to measure how long
 * one operation took. One lazily created instance is exposed through Log.
 */
using ElvaVio.OfficeConnect.Planning.Sheets;
using System;
using System.Diagnostics.Tracing;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Trace listeners select this source by this name.
    /// </summary>
    [EventSource(Name = "ElvaVio.Planning.Timing")]
    public class TimingEventSource : EventSource
    {
        /// <summary>
        /// Lazy with only a factory is thread-safe, so one instance is created even if Log is first
        /// read from several threads.
        /// </summary>
        private static Lazy<TimingEventSource> instance = new Lazy<TimingEventSource>(() => { return new TimingEventSource(); });

        public static TimingEventSource Log { get { return instance.Value; } }

        /// <summary>
        /// The ids run from 1 in declaration order, RefreshStarted 1 through ChangeCompleted 6.
        /// Each must match the id its method passes to WriteEvent, and reordering the members
        /// changes the ids listeners see.
        /// </summary>
        private enum EventId
        {
            RefreshStarted = 1,
            RefreshCompleted,
            SubmitStarted,
            SubmitCompleted,
            ChangeStarted,
            ChangeCompleted
        }

        /// <summary>
        /// Private so that Log is the only way to get an instance.
        /// </summary>
        private TimingEventSource()
        {

        }

        /// <summary>
        /// NonEvent stops EventSource from treating these public overloads as events; only the
        /// private methods carrying Event attributes are registered.
        /// </summary>
        [NonEvent]
        public void RefreshStarted(SheetOperationProperties sheetOperationProperties)
        {
            if (sheetOperationProperties == null) throw new ArgumentNullException("sheetOperationProperties");
            this.RefreshStarted(sheetOperationProperties.SheetName, sheetOperationProperties.CorrelationId);
        }

        /// <summary>
        /// {0} in the message is filled from the name argument.
        /// </summary>
        [Event((int)EventId.RefreshStarted, Message = "Started refresh {0}")]
        private void RefreshStarted(string name, Guid id)
        {
            this.WriteEvent((int)EventId.RefreshStarted, name, id);
        }

        [NonEvent]
        public void RefreshCompleted(SheetOperationProperties sheetOperationProperties)
        {
            if (sheetOperationProperties == null) throw new ArgumentNullException("sheetOperationProperties");
            this.RefreshCompleted(sheetOperationProperties.SheetName, sheetOperationProperties.CorrelationId);
        }

        [Event((int)EventId.RefreshCompleted, Message = "Completed refresh {0}")]
        private void RefreshCompleted(string name, Guid id)
        {
            this.WriteEvent((int)EventId.RefreshCompleted, name, id);
        }

        [NonEvent]
        public void SubmitStarted(SheetOperationProperties sheetOperationProperties)
        {
            if (sheetOperationProperties == null) throw new ArgumentNullException("sheetOperationProperties");
            this.SubmitStarted(sheetOperationProperties.SheetName, sheetOperationProperties.CorrelationId);
        }

        [Event((int)EventId.SubmitStarted, Message = "Started submit {0}")]
        private void SubmitStarted(string name, Guid id)
        {
            this.WriteEvent((int)EventId.SubmitStarted, name, id);
        }

        [NonEvent]
        public void SubmitCompleted(SheetOperationProperties sheetOperationProperties)
        {
            if (sheetOperationProperties == null) throw new ArgumentNullException("sheetOperationProperties");
            this.SubmitCompleted(sheetOperationProperties.SheetName, sheetOperationProperties.CorrelationId);
        }

        [Event((int)EventId.SubmitCompleted, Message = "Completed submit {0}")]
        private void SubmitCompleted(string name, Guid id)
        {
            this.WriteEvent((int)EventId.SubmitCompleted, name, id);
        }

        /// <summary>
        /// Change events report OperationName where refresh and submit report SheetName.
        /// </summary>
        [NonEvent]
        public void ChangeStarted(SheetOperationProperties sheetOperationProperties)
        {
            if (sheetOperationProperties == null) throw new ArgumentNullException("sheetOperationProperties");
            this.ChangeStarted(sheetOperationProperties.OperationName, sheetOperationProperties.CorrelationId);
        }

        [Event((int)EventId.ChangeStarted, Message = "Started change {0}")]
        private void ChangeStarted(string name, Guid id)
        {
            this.WriteEvent((int)EventId.ChangeStarted, name, id);
        }

        [NonEvent]
        public void ChangeCompleted(SheetOperationProperties sheetOperationProperties)
        {
            if (sheetOperationProperties == null) throw new ArgumentNullException("sheetOperationProperties");
            this.ChangeCompleted(sheetOperationProperties.OperationName, sheetOperationProperties.CorrelationId);
        }

        [Event((int)EventId.ChangeCompleted, Message = "Completed change {0}")]
        private void ChangeCompleted(string name, Guid id)
        {
            this.WriteEvent((int)EventId.ChangeCompleted, name, id);
        }
    }
}
