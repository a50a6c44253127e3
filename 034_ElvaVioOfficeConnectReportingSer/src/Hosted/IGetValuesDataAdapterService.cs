using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Hosted
{
    /// <summary>
    /// Contract for the service that reads report values through the data adapter of an instance.
    /// </summary>
    public interface IGetValuesDataAdapterService
    {
        /// <summary>
        /// Gets the values of a value request for the specified instance.
        /// </summary>
        Task<ReportValueResult> GetValuesAsync(DataInstance dataInstance, ConnectionInfo connectionInfo, ICredential credential,
            ReportValueRequest valueRequest, CalendarResult calendarResult, CancellationToken cancellationToken);
    }
}
