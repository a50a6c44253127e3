using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Base class for calendar element identities (periods/days/years) in OC Report Builder
    /// </summary>
    public abstract class ReportingCalendarElementIdentity : CalendarElementIdentity
    {
        /// <summary>
        /// Indicates whether this element identity is absolute or relative
        /// </summary>
        public abstract bool IsRelative { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        protected ReportingCalendarElementIdentity(ReportElementType elementType, CalendarIdentity calendarId)
            : base(elementType, calendarId)
        {
        }
    }
}
