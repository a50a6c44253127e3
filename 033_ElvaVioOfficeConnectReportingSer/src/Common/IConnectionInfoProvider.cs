/*
 * Supplies the current connection info each time it is asked.
 */
using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Reporting.Services.Common
{
    public interface IConnectionInfoProvider
    {
        ConnectionInfo GetConnectionInfo();
    }
}
