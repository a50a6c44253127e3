using ElvaVio.Reporting.DataAdapter;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Represents an event triggered when a calendar element retrieval operation completes.
    /// </summary>
    public class CalendarResultCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a <see cref="CalendarResult"/> indicating whether calendar elements
        /// were retrieved successfully or error information.
        /// </summary>
        public CalendarResult CalendarResult { get; }

        /// <summary>
        /// Gets the <see cref="DataInstance"/> whose calendar elements were retrieved.
        /// </summary>
        public DataInstance Instance { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarResultCompletedEventArgs"/> class
        /// with a completed result and instance.
        /// </summary>
        /// <param name="calendarResult">A <see cref="CalendarResult"/> containing the results of a calendar element retrieval operation.</param>
        /// <param name="instance">A <see cref="DataInstance"/> that the calendar result was under.</param>
        public CalendarResultCompletedEventArgs(CalendarResult calendarResult, DataInstance instance)
        {
            // Both values are stored as given with no null check, so handlers should be prepared
            // for a null result or instance.
            CalendarResult = calendarResult;
            // The instance is kept alongside the result so a handler can tell which data instance
            // the calendar lookup belonged to.
            Instance = instance;
        }
    }
}
