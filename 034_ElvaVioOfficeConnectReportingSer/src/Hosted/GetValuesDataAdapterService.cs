/*
 * Retrieves report values for a data instance by calling the ExecuteActionAsync overload that
 * takes an adapter id, with a delegate passing the value request, calendar result and cancellation
 * token to the adapter.
 */
using System;
using System.Threading;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services.Hosted
{
    public class GetValuesDataAdapterService : DataAdapterService, IGetValuesDataAdapterService
    {
        public GetValuesDataAdapterService(IDataAdapterAccessor adapterAccessor, IDataAdapterActionExecuter actionExecuter)
            : base(adapterAccessor, actionExecuter)
        {
        }

        public async Task<ReportValueResult> GetValuesAsync(DataInstance dataInstance, ConnectionInfo connectionInfo, ICredential credential,
            ReportValueRequest valueRequest, CalendarResult calendarResult, CancellationToken cancellationToken)
        {
            // Only the instance is checked, because its DataAdapterId is read below and a null
            // instance would otherwise fail there with a less clear error.
            Throw.IfNull(dataInstance, nameof(dataInstance));

            var result = await ExecuteActionAsync(
                dataInstance.DataAdapterId,
                connectionInfo,
                credential,
                d => d.GetValuesAsync(dataInstance, valueRequest, calendarResult, cancellationToken)).ConfigureAwait(false);

            return result;
        }
    }
}
