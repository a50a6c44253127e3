namespace ElvaVio.OfficeConnect.Reporting.Services.Hosted
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;
	using ElvaVio.Common;
	using ElvaVio.Reporting.Common;
	using ElvaVio.Reporting.DataAdapter;
	using Common;
	using Connection;
	using Controller;
	using OfficeConnect.Reporting.Common;

	/// <summary>
	/// Provides methods to retrieve data for a particular instance
	/// </summary>
	public class RefreshInstanceDataAccess : IInstanceDataAccess
	{
		private readonly ConnectionInfo connectionInfo;
		private readonly ICredential credential;
		private readonly IInstanceDataAdapterService instanceService;
		private readonly IGetValuesDataAdapterService getValuesService;
		/// <summary>
		/// Set only by InitCalendars, so it stays null until the calendar provider has been
		/// requested at least once.
		/// </summary>
		private CalendarResult calendarResult;
		private readonly ReportElementResult elementResult;

		public RefreshInstanceDataAccess(
			DataInstance instance,
			ConnectionInfo connectionInfo,
			ICredential credential,
			IInstanceDataAdapterService instanceService,
			IGetValuesDataAdapterService getValuesService,
			IReportElementAccess elementAccess,
			ICalendarElementAccessAsync calendarElementAccess,
			ICalendarInfoProviderAsync calendarInfoProvider)
		{
			this.DataInstance = Throw.IfNull(instance, nameof(instance));
			this.connectionInfo = Throw.IfNull(connectionInfo, nameof(connectionInfo));
			this.credential = Throw.IfNull(credential, nameof(credential));
			this.instanceService = Throw.IfNull(instanceService, nameof(instanceService));
			this.getValuesService = Throw.IfNull(getValuesService, nameof(getValuesService));
			// Elements are read once, when this object is built, and the same result is returned
			// by every later element call.
			this.elementResult = Throw.IfNull(elementAccess, nameof(elementAccess)).ReportElementResult;
			this.CalendarElementAccess = Throw.IfNull(calendarElementAccess, nameof(calendarElementAccess));
			this.CalendarInfoProvider = Throw.IfNull(calendarInfoProvider, nameof(calendarInfoProvider));
		}

		/// <summary>
		/// Gets reflects the data instance that was used to create this data access
		/// </summary>
		public DataInstance DataInstance { get; }

		public ICalendarProvider CalendarProvider { get; private set; }

		private ICalendarElementAccessAsync CalendarElementAccess { get; }

		private ICalendarInfoProviderAsync CalendarInfoProvider { get; }

		/// <summary>
		/// Initializes the calendars from the data instance if they have not been initialized yet
		/// </summary>
		public async Task<ICalendarProvider> GetCalendarProviderAsync()
		{
			if (this.CalendarProvider == null)
			{
				// The check is not guarded by a lock, so two callers arriving together can both
				// load calendars, and the last one to finish wins.
				await this.InitCalendars().ConfigureAwait(false);
			}
			return this.CalendarProvider;
		}

		/// <summary>
		/// Pings the data instance to see if it is still there
		/// </summary>
		public Task<bool> CheckSessionAsync()
		{
			// There is no actual round trip; the session is always reported as alive.
			return Task.FromResult(true);
		}

		/// <summary>
		/// Creates a helper to access and work with a workbook's worksheet elements
		/// </summary>
		/// <param name="useRestrictedTypeRollup">Represents whether or not to use restricted rollups for type elements</param>
		public async Task<ReportElementHelper> CreateElementHelperAsync(bool useRestrictedTypeRollup)
		{
			return new ReportElementHelper(this.elementResult, this.DataInstance, await this.GetCalendarProviderAsync().ConfigureAwait(false), useRestrictedTypeRollup);
		}

		public ReportElementResult GetElements() => this.elementResult;

		public Task<ReportElementResult> GetElementsAsync(GetElementsOption getElementsOption, CancellationToken cancellationToken)
		{
			// The option and the cancellation token are not used.
			return Task.FromResult(this.elementResult);
		}

		/// <summary>
		/// Gets information about which product features are enabled for the active instance of the current user
		/// </summary>
		public async Task<InstanceProductFeatures> GetInstanceProductFeaturesAsync()
		{
			return await this.instanceService.GetInstanceProductFeaturesAsync(this.DataInstance, this.connectionInfo, this.credential).ConfigureAwait(false);
		}

		/// <summary>
		/// Gets Values from a Get Values Request
		/// </summary>
		/// <param name="valueRequest">GVR to request values against</param>
		/// <param name="operationToken">A token that can be used to track the current operation</param>
		/// <param name="cancellationToken">A token that allows cancellation of the task</param>
		/// <returns>The result of the get values request for an account within the selected business process.</returns>
		/// <exception cref="OperationCanceledException">This operation was canceled by the user.</exception>
		public async Task<ReportValueResult> GetValuesAsync(ReportValueRequest valueRequest, DataAdapterOperationToken operationToken, CancellationToken cancellationToken)
		{
			// Passes the cached calendar result, which is null if GetCalendarProviderAsync has not
			// run before this call.
			return await this.getValuesService.GetValuesAsync(this.DataInstance, this.connectionInfo, this.credential, valueRequest, this.calendarResult, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// This data access only reads values for a refresh; writing values is not supported.
		/// </summary>
		public Task<SetValuesResult> SetValuesAsync(SetValuesRequest request, CancellationToken cancellationToken)
		{
			throw new NotSupportedException("Values can't be written through a refresh data access.");
		}

		/// <summary>
		/// This data access only reads values for a refresh; writable coordinates are not supported.
		/// </summary>
		public ReportCoordinateResult GetWritableCoordinates(ReportRequest request, DataAdapterOperationToken operationToken, CancellationToken cancellationToken)
		{
			throw new NotSupportedException("Writable coordinates can't be read through a refresh data access.");
		}

		/// <summary>
		/// The hosted data adapter services offer no telemetry channel.
		/// </summary>
		public void TrackTelemetry(TelemetryData telemetryData)
		{
			throw new NotSupportedException("Telemetry can't be tracked through a refresh data access.");
		}

		/// <summary>
		/// Initializes the calendars from the data instance if they have not been initialized yet
		/// </summary>
		private async Task InitCalendars()
		{
			if (this.CalendarProvider == null)
			{
				var calendarResult = await this.CalendarElementAccess.GetCalendarResultAsync().ConfigureAwait(false);
				// The result is stored before the manager is built, so GetValuesAsync can see it
				// even if registration throws.
				this.calendarResult = calendarResult;
				CalendarManager manager = new CalendarManager();
				manager.RegisterCalendars(this.calendarResult);

				// Assigned last, so the provider stays null and the next call retries if loading
				// or registration fails.
				this.CalendarProvider = manager;
			}
		}
	}
}
