/*
 * Emits timing events through .NET EventSource for listeners such as ETW or EventListener to
 * record. Each operation has a Started and a Completed method that pass the same Guid, so a
 * listener can pair the two and measure the time between them. Events 1 to 18 time report, sheet,
 * location, label, cache, group and hierarchy work; events 300 to 303 time any EventType operation
 * and its sub operations. All callers share the one instance returned by Log.
 */
using System;
using System.Diagnostics.Tracing;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    [EventSource(Name = "ElvaVio.OfficeConnect.Timing")]
    public class TimingEventSource : EventSource
    {
        /// <summary>
        /// Lazy in its default thread-safe mode creates the source on the first access to Log and
        /// hands every thread the same instance, so the provider is set up once.
        /// </summary>
        private static readonly Lazy<TimingEventSource> instance = new Lazy<TimingEventSource>(() => new TimingEventSource());

        public static TimingEventSource Log { get { return instance.Value; } }

        /// <summary>
        /// The private constructor leaves Log as the only way to get a source.
        /// </summary>
        private TimingEventSource() { }

        #region Report
        /// <summary>
        /// The number in each Event attribute must equal the first argument to WriteEvent in its
        /// method, and the remaining arguments must follow the method's parameters in order,
        /// because EventSource matches payload to parameters by position.
        /// </summary>
        [Event(1, Message = "Started report {0}")]
        public void ReportStarted(string reportName, Guid id)
        {
            this.WriteEvent(1, reportName, id);
        }

        [Event(2, Message = "Completed report {0}")]
        public void ReportCompleted(string reportName, Guid id)
        {
            this.WriteEvent(2, reportName, id);
        }

        [Event(3, Message = "Started sheet {0} for report {1}")]
        public void SheetGenerateStarted(string sheetName, string reportName, Guid id)
        {
            this.WriteEvent(3, sheetName, reportName, id);
        }

        [Event(4, Message = "Completed sheet {0} for report {1}")]
        public void SheetGenerateCompleted(string sheetName, string reportName, Guid id, int requestCount)
        {
            // requestCount is the one payload field beyond names and id; it goes last, after id,
            // matching the parameter order.
            this.WriteEvent(4, sheetName, reportName, id, requestCount);
        }

        [Event(5, Message = "Started sheet result mapping for sheet {0} for report {1}")]
        public void SheetMappingStarted(string sheetName, string reportName, Guid id)
        {
            this.WriteEvent(5, sheetName, reportName, id);
        }

        [Event(6, Message = "Completed sheet result mapping for sheet {0} for report {1}")]
        public void SheetMappingCompleted(string sheetName, string reportName, Guid id)
        {
            this.WriteEvent(6, sheetName, reportName, id);
        }

        [Event(7, Message = "Started updating locations for report {0}")]
        public void UpdateLocationStarted(string reportName, Guid id)
        {
            this.WriteEvent(7, reportName, id);
        }

        [Event(8, Message = "Completed updating locations for report {0}")]
        public void UpdateLocationCompleted(string reportName, Guid id)
        {
            this.WriteEvent(8, reportName, id);
        }

        [Event(9, Message = "Started label refresh for report {0}")]
        public void LabelRefreshStarted(string sheetName, string reportName, Guid id)
        {
            this.WriteEvent(9, sheetName, reportName, id);
        }

        [Event(10, Message = "Completed label refresh for report {0}")]
        public void LabelRefreshCompleted(string sheetName, string reportName, Guid id)
        {
            this.WriteEvent(10, sheetName, reportName, id);
        }

        [Event(11, Message = "Started refresh cache for report {0}")]
        public void RefreshWorksheetCacheStarted(string reportName, Guid id)
        {
            this.WriteEvent(11, reportName, id);
        }

        [Event(12, Message = "Completed refresh cache for report {0}")]
        public void RefreshWorksheetCacheCompleted(string reportName, Guid id)
        {
            this.WriteEvent(12, reportName, id);
        }

        [Event(13, Message = "Started groups update for report {0}")]
        public void UpdateReportGroupsStarted(string reportName, Guid id)
        {
            this.WriteEvent(13, reportName, id);
        }

        [Event(14, Message = "Completed groups update for report {0}")]
        public void UpdateReportGroupsCompleted(string reportName, Guid id)
        {
            this.WriteEvent(14, reportName, id);
        }

        [Event(15, Message = "Started static hierarchy update for report {0}")]
        public void UpdateStaticHierarchiesStarted(string reportName, Guid id)
        {
            this.WriteEvent(15, reportName, id);
        }

        [Event(16, Message = "Completed static hierarchy update for report {0}")]
        public void UpdateStaticHierarchiesCompleted(string reportName, Guid id)
        {
            this.WriteEvent(16, reportName, id);
        }

        [Event(17, Message = "Started dynamic hierarchy update for report {0}")]
        public void UpdateDynamicHierarchiesStarted(string reportName, Guid id)
        {
            this.WriteEvent(17, reportName, id);
        }

        [Event(18, Message = "Completed dynamic hierarchy update for report {0}")]
        public void UpdateDynamicHierarchiesCompleted(string reportName, Guid id)
        {
            this.WriteEvent(18, reportName, id);
        }

        #endregion

        #region Events
        /// <summary>
        /// The 300 range keeps these generic events apart from the report events 1 to 18. The
        /// EventType value is the first payload field, and eventTypeSpecificId lets a caller tell
        /// two runs of the same EventType apart.
        /// </summary>
        [Event(300, Message = "Event {0} started")]
        public void EventStarted(EventType eventType, string eventTypeSpecificId)
        {
            this.WriteEvent(300, eventType, eventTypeSpecificId);
        }

        [Event(301, Message = "Event {0} completed")]
        public void EventCompleted(EventType eventType, string eventTypeSpecificId)
        {
            this.WriteEvent(301, eventType, eventTypeSpecificId);
        }

        /// <summary>
        /// A sub event carries both the outer and the inner EventType, for example ApplyReport with
        /// ApplyReport_ValidateApply, so a listener can nest its timing under the outer event's.
        /// </summary>
        [Event(302, Message = "Sub event {1} of event {0} started")]
        public void SubEventStarted(EventType eventType, EventType subEventType, string eventTypeSpecificId)
        {
            this.WriteEvent(302, eventType, subEventType, eventTypeSpecificId);
        }

        [Event(303, Message = "Sub event {1} of event {0} completed")]
        public void SubEventCompleted(EventType eventType, EventType subEventType, string eventTypeSpecificId)
        {
            this.WriteEvent(303, eventType, subEventType, eventTypeSpecificId);
        }
        #endregion
    }
}
