/*
 * Carries a calendar result and an elements-version identity for a custom coordinate action. Only
 * the calendar result goes through a null check; the version is stored as given.
 */
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class CustomCoordinateActionPayload
    {
        public CustomCoordinateActionPayload(CalendarResult calendarResult, Identity elementsVersion)
        {
            CalendarResult = Throw.IfNull(calendarResult, nameof(calendarResult));
            ElementsVersion = elementsVersion;
        }

        public CalendarResult CalendarResult { get; }
        public Identity ElementsVersion { get; }
    }
}
