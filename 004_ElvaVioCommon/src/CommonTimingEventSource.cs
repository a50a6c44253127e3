/*
 * Publishes start and completion timing events, both plain and nested, under the source name
 * ElvaVio.Common.Timing, through a single lazily created instance reached via Log.
 */
namespace ElvaVio.Common
{
    using System;
    using System.Diagnostics.Tracing;

    [EventSource(Name = "ElvaVio.Common.Timing")]
    public class CommonTimingEventSource : EventSource
    {
        /// <summary>
        /// Lazy creates the instance on first access to Log and is thread-safe by default. The
        /// private constructor means no second source with this name is made here.
        /// </summary>
        private static readonly Lazy<CommonTimingEventSource> instance = new Lazy<CommonTimingEventSource>(() => new CommonTimingEventSource());

        public static CommonTimingEventSource Log => instance.Value;

        private CommonTimingEventSource()
        {
        }

        [Event(400, Message = "Event {0} started")]
        public void EventStarted(TimingEventType eventType, string eventTypeSpecificId)
        {
            // The ID passed to WriteEvent must equal the one in the Event attribute. Arguments
            // follow parameter order, so {0} in the message is the event type.
            this.WriteEvent(400, eventType, eventTypeSpecificId);
        }

        [Event(401, Message = "Event {0} completed")]
        public void EventCompleted(TimingEventType eventType, string eventTypeSpecificId)
        {
            this.WriteEvent(401, eventType, eventTypeSpecificId);
        }

        [Event(402, Message = "Sub event {1} of event {0} started")]
        public void SubEventStarted(TimingEventType eventType, TimingEventType subEventType, string eventTypeSpecificId)
        {
            // Here {0} is the parent event type and {1} the sub event type, matching the argument
            // order.
            this.WriteEvent(402, eventType, subEventType, eventTypeSpecificId);
        }

        [Event(403, Message = "Sub event {1} of event {0} completed")]
        public void SubEventCompleted(TimingEventType eventType, TimingEventType subEventType, string eventTypeSpecificId)
        {
            this.WriteEvent(403, eventType, subEventType, eventTypeSpecificId);
        }
    }
}
