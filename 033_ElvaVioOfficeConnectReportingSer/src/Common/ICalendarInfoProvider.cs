/*
 * Synchronous calendar metadata contract extending the asynchronous one. It gives the overall date
 * range, a calendar by identity, a duration type by id, and date validation.
 */
using ElvaVio.Reporting.DataAdapter;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface ICalendarInfoProvider : ICalendarInfoProviderAsync
    {
        CalendarDateRange CalendarRange { get; }

        SourceCalendar GetCalendar(CalendarIdentity calendarId);

        CalendarDurationType GetDurationType(string id);

        DateTime GetValidReportDate(DateTime dateToValidate);

        bool IsValidDate(DateTime dateToCheck);
    }
}
