/*
 * Creates data access objects for the current data instance and connection by delegating to a
 * provider factory. Each creator fetches the data instance and the connection info again on every
 * call, so its result follows whatever instance and connection are current at that moment. The
 * instance provider depends only on the connection and is not created when no connection is
 * available.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
  public class DataAccessClient : IDataAccessClient
  {
    private readonly IDataAccessProviderFactory dataAccessProviderFactory;
    private readonly IDataInstanceClient dataInstanceClient;
    private readonly IGetConnectionInfoClient connectionInfoClient;

    public DataAccessClient(IDataAccessProviderFactory dataAccessProviderFactory, IDataInstanceClient dataInstanceClient, IGetConnectionInfoClient connectionInfoClient)
    {
      this.dataAccessProviderFactory = Throw.IfNull(dataAccessProviderFactory, nameof(dataAccessProviderFactory));
      this.dataInstanceClient = Throw.IfNull(dataInstanceClient, nameof(dataInstanceClient));
      this.connectionInfoClient = Throw.IfNull(connectionInfoClient, nameof(connectionInfoClient));
    }

    public async Task<IInstanceProviderAsync> CreateInstanceProviderAsync()
    {
      var connection = await connectionInfoClient.GetConnectionInfoAsync().ConfigureAwait(false);
      // With no connection, null is returned without calling the factory. Otherwise the
      // connection's data adapter id is cast to int, which throws if the id has no value.
      return connection == null
        ? null
        : dataAccessProviderFactory.CreateInstanceProvider((int)connection.DataAdapterId, connection);
    }

    public async Task<IReportElementAccess> CreateElementAccessAsync()
    {
      // The parameterless overload passes ensureLatest as false; what that flag does is decided by
      // the factory.
      return await CreateElementAccessAsync(false).ConfigureAwait(false);
    }

    public async Task<IReportElementAccess> CreateElementAccessAsync(bool ensureLatest)
    {
      // The instance and the connection are both awaited before the factory call, so the factory
      // receives resolved values rather than tasks.
      return await dataAccessProviderFactory.CreateElementAccessAsync(
        await dataInstanceClient.GetDataInstanceAsync().ConfigureAwait(false),
        await connectionInfoClient.GetConnectionInfoAsync().ConfigureAwait(false),
        ensureLatest).ConfigureAwait(false);
    }

    public async Task<ICalendarElementAccessAsync> CreateCalendarElementAccessAsync()
    {
      return dataAccessProviderFactory.CreateCalendarElementAccess(
        await dataInstanceClient.GetDataInstanceAsync().ConfigureAwait(false),
        await connectionInfoClient.GetConnectionInfoAsync().ConfigureAwait(false));
    }

    public async Task<ICalendarInfoProviderAsync> CreateCalendarInfoProviderAsync()
    {
      return dataAccessProviderFactory.CreateCalendarInfoProvider(
        await dataInstanceClient.GetDataInstanceAsync().ConfigureAwait(false),
        await connectionInfoClient.GetConnectionInfoAsync().ConfigureAwait(false));
    }

    public async Task<ICoordinateActionResultProvider> CreateCoordinateActionResultProviderAsync()
    {
      return dataAccessProviderFactory.CreateCoordinateActionResultProvider(
        await dataInstanceClient.GetDataInstanceAsync().ConfigureAwait(false),
        await connectionInfoClient.GetConnectionInfoAsync().ConfigureAwait(false));
    }

    public async Task<DataInstance> GetDataInstanceAsync()
    {
      return await dataInstanceClient.GetDataInstanceAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Cleanup is left entirely to the factory; this client holds no state of its own to release.
    /// </summary>
    public Task CleanUp()
    {
      return dataAccessProviderFactory.CleanUp();
    }
  }
}
