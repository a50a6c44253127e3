/*
 * Asynchronous calendar metadata contract. It gives the supported date range, duration types
 * resolved from a batch of ids, a calendar's year duration, and checks or maps a date to a valid
 * report date.
 */
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface ICalendarInfoProviderAsync
    {
        Task<CalendarDateRange> GetCalendarRangeAsync();

        Task<IEnumerable<CalendarDurationType>> GetDurationTypesAsync(IEnumerable<string> ids);

        Task<CalendarDurationType> GetYearDurationAsync(CalendarIdentity calendarId);

        Task<DateTime> GetValidReportDateAsync(DateTime dateToValidate);

        Task<bool> IsValidDateAsync(DateTime dateToCheck);
    }
}
