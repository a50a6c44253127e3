/*
 * Hands out data-access objects for reporting, all built on the one adapter accessor and action
 * executer given to the constructor, plus an optional cache. Element access comes from a single
 * ReportElementAccessFactory, and calendar providers are cached per DataInstance. Instance and
 * coordinate-action providers are built new on every call. Requesting element access with
 * ensureLatest drops that instance's cached calendar provider. CleanUp tears everything down: the
 * element factory first, then the calendar cache, then the accessor and executer.
 */
using System.Threading.Tasks;
using System.Collections.Concurrent;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Client;
using ElvaVio.OfficeConnect.Reporting.Services.DataAccess;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Services.Bridge
{
	#region Class

	public class DataAccessProviderFactory : IDataAccessProviderFactory
	{
		#region Fields

		private readonly IDataAdapterAccessor adapterAccessor;
		private readonly IDataAccessCache cache;
		private readonly IDataAdapterActionExecuter actionExecuter;
		private readonly ReportElementAccessFactory elementAccessFactory;
		/// <summary>
		/// Keyed by DataInstance, so one provider is kept per instance as judged by DataInstance's
		/// equality.
		/// </summary>
		private readonly ConcurrentDictionary<DataInstance, CalendarProvider> calendarProviders = new ConcurrentDictionary<DataInstance, CalendarProvider>();

		#endregion

		#region Constructors

		public DataAccessProviderFactory(
			ICredentialProvider credentialProvider,
			IDataAdapterSettingsProviderFactory adapterSettingsProviderFactory,
			IDataAdapterActionExecuter actionExecuter,
			IDataAdapterAccessor adapterAccessor,
			IDataAccessCache cache)
		{
			Throw.IfNull(adapterSettingsProviderFactory, nameof(adapterSettingsProviderFactory));

			this.actionExecuter = Throw.IfNull(actionExecuter, nameof(actionExecuter));
			this.adapterAccessor = Throw.IfNull(adapterAccessor, nameof(adapterAccessor));
			// cache may be null, and the four-argument constructor always passes null. It is
			// handed as is to ReportElementAccessFactory and to each CalendarProvider.
			this.cache = cache;

			elementAccessFactory = new ReportElementAccessFactory(this.adapterAccessor, this.actionExecuter, this.cache);
		}

		/// <summary>
		/// Same as the main constructor, but with no data-access cache.
		/// </summary>
		public DataAccessProviderFactory(
			ICredentialProvider credentialProvider,
			IDataAdapterSettingsProviderFactory adapterSettingsProviderFactory,
			IDataAdapterActionExecuter actionExecuter,
			IDataAdapterAccessor adapterAccessor) : this(credentialProvider, adapterSettingsProviderFactory, actionExecuter, adapterAccessor, null) { }

		#endregion

		#region IDataAccessProviderFactory Members

		public async Task<IReportElementAccess> CreateElementAccessAsync(DataInstance instance, ConnectionInfo connectionInfo, bool ensureLatest)
		{
			var elementAccess = await elementAccessFactory.Create(instance, connectionInfo, ensureLatest).ConfigureAwait(false);
			// After a forced reload, the calendar provider for this instance is discarded, so the
			// next calendar request builds a new one.
			if (ensureLatest)
				calendarProviders.TryRemove(instance, out var _);

			return elementAccess;
		}

		public IInstanceProviderAsync CreateInstanceProvider
		(
			int adapterId,
			ConnectionInfo connectionInfo)
		{
			Throw.IfNegative(adapterId, nameof(adapterId));
			Throw.IfNull(connectionInfo, nameof(connectionInfo));

			// A new client and provider are created on every call; nothing is kept, unlike the
			// calendar providers.
			var client = new InstanceDataAdapterClient(adapterAccessor, actionExecuter);
			return new InstanceProvider(adapterId, connectionInfo, client);
		}

		public ICalendarElementAccessAsync CreateCalendarElementAccess(DataInstance instance, ConnectionInfo connectionInfo)
		{
			// This method and CreateCalendarInfoProvider return the same cached CalendarProvider
			// for an instance, so one object serves both interfaces.
			return GetCalendarProvider(instance, connectionInfo);
		}

		public ICalendarInfoProviderAsync CreateCalendarInfoProvider(DataInstance instance, ConnectionInfo connectionInfo)
		{
			return GetCalendarProvider(instance, connectionInfo);
		}

		public ICoordinateActionResultProvider CreateCoordinateActionResultProvider(DataInstance dataInstance, ConnectionInfo connectionInfo)
		{
			Throw.IfNull(dataInstance, nameof(dataInstance));
			Throw.IfNull(connectionInfo, nameof(connectionInfo));

			var client = new CoordinateActionDataAdapterClient(adapterAccessor, actionExecuter);
			return new CoordinateActionResultProvider(dataInstance, connectionInfo, client);
		}

		public async Task CleanUp()
		{
			// The element factory is cleaned first, then the calendar cache is cleared. The
			// accessor and executer that all these clients use are cleaned up last.
			await elementAccessFactory.CleanUp().ConfigureAwait(false);
			calendarProviders.Clear();

			adapterAccessor.CleanUp();
			actionExecuter.CleanUp();
		}

		private CalendarProvider GetCalendarProvider(DataInstance instance, ConnectionInfo connectionInfo)
		{
			Throw.IfNull(instance, nameof(instance));
			Throw.IfNull(connectionInfo, nameof(connectionInfo));

			// The connectionInfo captured here belongs to the first caller for this instance.
			// Later calls with a different connectionInfo still get that provider until it is
			// removed by ensureLatest or CleanUp.
			return calendarProviders.GetOrAdd(instance, i =>
			{
				return new CalendarProvider(i, connectionInfo, new CalendarDataAdapterClient(adapterAccessor, actionExecuter), cache);
			});
		}

		#endregion
	} // DataAccessProviderFactory

	#endregion
}
