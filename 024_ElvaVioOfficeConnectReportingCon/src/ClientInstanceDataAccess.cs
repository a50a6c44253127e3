using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Provides instances and methods for accessing data in the current client instance.
    /// </summary>
    /// <remarks>
    /// Used with <see cref="ReportControllerProvider.GetInstanceDataAccessAsync"/> to get a data access service component.
    /// </remarks>
    public class ClientInstanceDataAccess : IInstanceDataAccess
    {
        ReportElementResult elementResult;
        private readonly DataSession session;
        private ICalendarProvider calendarProvider;

        /// <summary>
        /// Calendar provider taken lazily from the session on first read and then cached for the
        /// life of this object.
        /// </summary>
        public ICalendarProvider CalendarProvider 
        { 
            get
            {
                if (calendarProvider == null)
                {
                    calendarProvider = session.CalendarManager;
                }
                return calendarProvider; 
            }
        }

        /// <summary>
        /// Completes synchronously; the provider comes from the cached session property, not from a
        /// remote call.
        /// </summary>
        public Task<ICalendarProvider> GetCalendarProviderAsync()
        {
            return Task.FromResult(CalendarProvider);
        }

        /// <summary>
        /// The instance to which this data access service is targeted.
        /// </summary>
        public DataInstance DataInstance { get; }

        /// <summary>
        /// An instance data provider object this data access service is making its calls on.
        /// </summary>
        public IInstanceDataProvider DataProvider { get; }

        /// <summary>
        /// Initializes an instance of <see cref="ClientInstanceDataAccess"/> with the specified <see cref="DataSession"/>.
        /// </summary>
        /// <param name="session">A session facilitating the operations this data access service will perform.</param>
        /// <exception cref="System.ArgumentNullException"/>
        public ClientInstanceDataAccess(DataSession session)
        {
            // Session is required; instance and provider below are read from it once at
            // construction and never refreshed.
            this.session = ElvaVio.Common.Throw.IfNull(session, "session");
            DataInstance = session.DataInstance;
            DataProvider = session.DataProvider;
        }

        /// <summary>
        /// Ensure that the saved session is still available, recreating a session if needed.
        /// </summary>
        /// <returns>true, if the session is available and ready for use; otherwise, false.</returns>
        public async Task<bool> CheckSessionAsync()
        {
            // Delegates to the session; the cached provider and instance taken at construction are
            // not updated here.
            return await session.CheckSessionAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Create the element helper object for this data access service component.
        /// </summary>
        /// <param name="useRestrictedTypeRollup">A flag indicating whether restricted type rollup is enabled.</param>
        /// <returns>A <see cref="Task"/> representing the potentially asynchronous work of creating the element helper.</returns>
        public Task<ReportElementHelper> CreateElementHelperAsync(bool useRestrictedTypeRollup)
        {
            // The element helper is built from the cached elements, so it reflects whatever
            // GetElements or GetElementsAsync last stored.
            return Task.FromResult(new ReportElementHelper(
                GetElements(),
                DataInstance,
                CalendarProvider,
                useRestrictedTypeRollup));
        }

        /// <summary>
        /// Returns the cached element result, asking the session only when nothing has been loaded
        /// yet; later calls reuse it.
        /// </summary>
        public ReportElementResult GetElements()
        {
            if (elementResult == null)
            {
                elementResult = session.GetElements();
            }
            return elementResult;
        }

        /// <summary>
        /// Always goes to the data provider and replaces the cached element result, so later
        /// GetElements and CreateElementHelperAsync calls see this fresh result.
        /// </summary>
        public async Task<ReportElementResult> GetElementsAsync(GetElementsOption getElementsOption, CancellationToken cancellationToken)
        {
            elementResult = await DataProvider.GetElementsAsync(DataInstance, getElementsOption, false, cancellationToken).ConfigureAwait(false);
            return elementResult;
        }

        public async Task<ReportValueResult> GetValuesAsync(ReportValueRequest valueRequest, DataAdapterOperationToken operationToken, CancellationToken cancellationToken)
        {
            return await DataProvider.GetValuesAsync(DataInstance, valueRequest, operationToken, cancellationToken).ConfigureAwait(false);
        }

        public async Task<SetValuesResult> SetValuesAsync(SetValuesRequest request, CancellationToken cancellationToken)
        {
            return await DataProvider.SetValuesAsync(DataInstance, request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Synchronous call, unlike the other data operations in this class.
        /// </summary>
        public ReportCoordinateResult GetWritableCoordinates(ReportRequest request, DataAdapterOperationToken operationToken, CancellationToken cancellationToken)
        {
            return this.DataProvider.GetWritableCoordinates(this.DataInstance, request, operationToken, cancellationToken);
        }

        public Task<InstanceProductFeatures> GetInstanceProductFeaturesAsync()
        {
            return this.DataProvider.GetInstanceProductFeaturesAsync(this.DataInstance);
        }

        public void TrackTelemetry(TelemetryData telemetryData)
        {
            this.DataProvider.TrackTelemetry(telemetryData);
        }
    }
}
