/*
 * Factory contract that builds the data access objects for one adapter or data instance over a
 * connection. These are an instance provider, element access (optionally ensuring it is the
 * latest), calendar element access, calendar info and a coordinate action provider. CleanUp is
 * asynchronous.
 */
using ElvaVio.Connection;
using ElvaVio.Reporting.DataAdapter;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface IDataAccessProviderFactory
    {
        IInstanceProviderAsync CreateInstanceProvider(int adapterId, ConnectionInfo connectionInfo);

        Task<IReportElementAccess> CreateElementAccessAsync(DataInstance instance, ConnectionInfo connectionInfo, bool ensureLatest);

        ICalendarElementAccessAsync CreateCalendarElementAccess(DataInstance instance, ConnectionInfo connectionInfo);

        ICalendarInfoProviderAsync CreateCalendarInfoProvider(DataInstance instance, ConnectionInfo connectionInfo);

        ICoordinateActionResultProvider CreateCoordinateActionResultProvider(DataInstance dataInstance, ConnectionInfo connectionInfo);

        Task CleanUp();
    }
}
