/*
 * Contract that asynchronously supplies a DataSourceInfo object to its callers.
 */
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients.Interfaces;

public interface IDataSourceInfoProvider
{
    Task<DataSourceInfo> GetDataSourceInfo();
}
