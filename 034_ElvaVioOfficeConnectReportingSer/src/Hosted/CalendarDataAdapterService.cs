/*
 * Exposes calendar retrieval for a data instance by validating the three inputs and delegating to
 * the shared ExecuteActionAsync of DataAdapterService, which is handed a delegate that asks the
 * adapter object it supplies for the instance's calendars.
 */
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services.Hosted
{
    public class CalendarDataAdapterService : DataAdapterService, ICalendarDataAdapterService
    {
        public CalendarDataAdapterService(IDataAdapterAccessor adapterAccessor, IDataAdapterActionExecuter actionExecutor)
            : base(adapterAccessor, actionExecutor)
        {
        }

        /// <summary>
        /// No cancellation token is taken, so the adapter call cannot be cancelled from here.
        /// </summary>
        public async Task<CalendarResult> GetCalendarsAsync(DataInstance instance, ConnectionInfo connectionInfo,
            ICredential credential)
        {
            Throw.IfNull(instance, nameof(instance));
            Throw.IfNull(connectionInfo, nameof(connectionInfo));
            Throw.IfNull(credential, nameof(credential));

            var result = await ExecuteActionAsync<CalendarResult>(
                instance,
                connectionInfo,
                credential,
                d => d.GetCalendarsAsync(instance)).ConfigureAwait(false);

            return result;
        }
    }
}
