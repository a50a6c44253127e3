/*
 * Contract for fetching the calendars of a data instance over a connection, using a credential
 * supplied by the caller.
 */
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface ICalendarDataAdapterService
    {
        Task<CalendarResult> GetCalendarsAsync(DataInstance instance, ConnectionInfo connectionInfo, ICredential credential);
    }
}
