/*
 * Contract for fetching the calendars of a data instance over a connection, with no credential
 * passed by the caller.
 */
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface ICalendarDataAdapterClient
    {
        Task<CalendarResult> GetCalendarsAsync(DataInstance dataInstance, ConnectionInfo connectionInfo);
    }
}
