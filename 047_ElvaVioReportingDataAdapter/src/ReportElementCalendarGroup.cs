namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A group node that holds the elements of one calendar.
    /// </summary>
    public class ReportElementCalendarGroup : ReportElementTypeGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementCalendarGroup"/> class.
        /// </summary>
        /// <param name="identity">The group identity.</param>
        /// <param name="calendarIdentity">The calendar identity.</param>
        /// <param name="name">The group name.</param>
        public ReportElementCalendarGroup(EntityIdentity identity, CalendarIdentity calendarIdentity, string name)
            : base(identity, name, KnownElementType.Calendar, string.Empty)
        {
            this.CalendarId = calendarIdentity;
        }

        /// <summary>
        /// Gets the calendar identity.
        /// </summary>
        public CalendarIdentity CalendarId { get; }
    }
}
