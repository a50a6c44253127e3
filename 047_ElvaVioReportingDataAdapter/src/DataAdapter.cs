using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// The base of every data adapter: a plug-in, found by MEF through its
    /// <see cref="DataAdapterAttribute"/>, that delivers the instances, elements, calendars and
    /// values of one kind of data source.
    /// </summary>
    /// <remarks>
    /// The public members check the session of the data instance they work on and wrap unexpected
    /// failures in a <see cref="DataAdapterException"/>; the protected <c>...Internal</c> members
    /// do the adapter's own work. Each of those comes in a synchronous and an asynchronous form
    /// whose default implementations call each other, so an adapter overrides one of the two.
    /// </remarks>
    public abstract class DataAdapter
    {
        private readonly object sessionLock = new object();
        private Session session;
        private DataInstance sessionInstance;

        /// <summary>
        /// Raised when an element request completes, including results that a later refresh replaces.
        /// </summary>
        public event EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted;

        /// <summary>
        /// Gets the data adapter ID; the same as the ID of its <see cref="DataAdapterAttribute"/>.
        /// </summary>
        public abstract int Id { get; }

        /// <summary>
        /// Gets the product features the adapter supports.
        /// </summary>
        public virtual ProductFeatures SupportedFeatures => ProductFeatures.None;

        /// <summary>
        /// Gets or sets the credential used to request data.
        /// </summary>
        public ICredential Credential { get; set; }

        /// <summary>
        /// Gets the connection information; <see langword="null"/> for an adapter created for its definitions only.
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; private set; }

        /// <summary>
        /// Gets or sets the settings of the adapter.
        /// </summary>
        public ISettingsProvider SettingsProvider { get; set; }

        /// <summary>
        /// Initializes the adapter with its connection and settings.
        /// </summary>
        /// <param name="info">The connection information; may be <see langword="null"/>.</param>
        /// <param name="settingsProvider">The settings provider; may be <see langword="null"/>.</param>
        public virtual void Initialize(ConnectionInfo info, ISettingsProvider settingsProvider)
        {
            this.ConnectionInfo = info;
            this.SettingsProvider = settingsProvider;
        }

        /// <summary>
        /// Returns a value indicating whether this adapter can serve the given connection.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <returns><see langword="true"/> if the adapter was initialized with an equivalent connection.</returns>
        public bool IsConnectionCompatible(ConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
            {
                return true;
            }

            return this.ConnectionInfo != null && this.ConnectionInfo.IsEquivalentTo(connectionInfo);
        }

        /// <summary>
        /// Returns a value indicating whether the adapter needs a (new) credential before it can work.
        /// </summary>
        /// <returns><see langword="true"/> if there is no valid credential.</returns>
        public bool RequiresCredentials()
        {
            return this.Credential == null || !this.Credential.IsValid();
        }

        /// <summary>
        /// Validates the current credential with the data source.
        /// </summary>
        /// <returns><see langword="true"/> if the credential is valid.</returns>
        public virtual bool ValidateCredential()
        {
            return this.ValidateCredentialInternal(this.Credential);
        }

        /// <summary>
        /// Validates the current credential with the data source.
        /// </summary>
        /// <returns><see langword="true"/> if the credential is valid.</returns>
        public virtual Task<bool> ValidateCredentialAsync()
        {
            return this.ValidateCredentialInternalAsync(this.Credential);
        }

        /// <summary>
        /// Makes the given credential the current one and validates it with the data source.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <returns><see langword="true"/> if the credential is valid.</returns>
        public Task<bool> ValidateCredentialAsync(ICredential credential)
        {
            this.Credential = credential;

            return this.ValidateCredentialAsync();
        }

        /// <summary>
        /// Forgets the credential and the session.
        /// </summary>
        public virtual void ClearCredentials()
        {
            this.Credential = null;
            this.EndSession();
        }

        /// <summary>
        /// Tells the data source that the credential is no longer used.
        /// </summary>
        public virtual void InvalidateCredential()
        {
        }

        /// <summary>
        /// Releases what the adapter holds.
        /// </summary>
        public virtual void CleanUp()
        {
            this.EndSession();
        }

        /// <summary>
        /// Releases what the adapter holds for one data instance.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        public virtual void CleanUpInstance(DataInstance dataInstance)
        {
        }

        /// <summary>
        /// Gets the features a data instance supports.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns>The instance features.</returns>
        public virtual Task<InstanceProductFeatures> GetSupportedInstanceFeaturesAsync(DataInstance dataInstance)
        {
            return Task.FromResult(InstanceProductFeatures.None);
        }

        /// <summary>
        /// Gets the data instances the credential can use.
        /// </summary>
        /// <returns>The instances.</returns>
        public Task<DataInstanceResult> GetDataInstancesAsync()
        {
            return DataAdapterExecutor.ExecuteAsync(this.GetDataInstancesInternalAsync);
        }

        /// <summary>
        /// Gets the report elements of a data instance.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="forceRefresh">Whether cached elements must be fetched again.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The elements.</returns>
        public Task<ReportElementResult> RetrieveReportElementsAsync(DataInstance dataInstance, bool forceRefresh, CancellationToken cancellationToken)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));
            this.ResetSession(dataInstance);

            return DataAdapterExecutor.ExecuteAsync(() => this.GetReportElementsAsync(dataInstance, forceRefresh, cancellationToken));
        }

        /// <summary>
        /// Gets the calendars of a data instance.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns>The calendars.</returns>
        public Task<CalendarResult> GetCalendarsAsync(DataInstance dataInstance)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));
            this.ResetSession(dataInstance);

            return DataAdapterExecutor.ExecuteAsync(() => this.GetCalendarsInternalAsync(dataInstance));
        }

        /// <summary>
        /// Gets the values a request asks for.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="request">The value request.</param>
        /// <param name="calendarResult">The calendars of the instance.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The values.</returns>
        public Task<ReportValueResult> GetValuesAsync(DataInstance dataInstance, ReportValueRequest request, CalendarResult calendarResult, CancellationToken cancellationToken)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));
            Throw.IfNull(request, nameof(request));
            this.ResetSession(dataInstance);

            return DataAdapterExecutor.ExecuteAsync(
                () => this.GetValuesInternalAsync(dataInstance, request, calendarResult, cancellationToken),
                ex => new DataAdapterException(Strings.UnexpectedGetValuesError, ex));
        }

        /// <summary>
        /// Writes the values of a request.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="request">The request.</param>
        /// <param name="calendarResult">The calendars of the instance.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The result of the writing.</returns>
        public Task<SetValuesResult> SetValuesAsync(DataInstance dataInstance, SetValuesRequest request, CalendarResult calendarResult, CancellationToken cancellationToken)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));
            Throw.IfNull(request, nameof(request));
            this.ResetSession(dataInstance);

            return DataAdapterExecutor.ExecuteAsync(
                () => this.SetValuesInternalAsync(dataInstance, request, calendarResult, cancellationToken),
                ex => new DataAdapterException(Strings.UnexpectedSetValuesError, ex));
        }

        /// <summary>
        /// Gets the coordinates of a request whose values can be written.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="request">The request.</param>
        /// <param name="calendarResult">The calendars of the instance.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The writable coordinates.</returns>
        public ReportCoordinateResult GetWritableCoordinates(DataInstance dataInstance, ReportRequest request, CalendarResult calendarResult, CancellationToken cancellationToken)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));
            Throw.IfNull(request, nameof(request));
            this.ResetSession(dataInstance);

            return DataAdapterExecutor.Execute(
                () => this.GetWritableCoordinatesInternal(dataInstance, request, calendarResult, cancellationToken),
                ex => new DataAdapterException(Strings.UnexpectedGetWritableCoordinatesError, ex));
        }

        /// <summary>
        /// Gets information about the current model of the data source.
        /// </summary>
        /// <param name="elementsVersionId">The version of the elements the caller holds.</param>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns>The model information; <see langword="null"/> when the adapter has none.</returns>
        public virtual Task<ModelInformation> GetModelInformationAsync(Identity elementsVersionId, DataInstance dataInstance)
        {
            return Task.FromResult<ModelInformation>(null);
        }

        /// <summary>
        /// Gets the coordinate actions the adapter offers.
        /// </summary>
        /// <returns>The actions.</returns>
        public virtual IEnumerable<CoordinateAction> GetSupportedCoordinateActions()
        {
            return Enumerable.Empty<CoordinateAction>();
        }

        /// <summary>
        /// Runs a coordinate action.
        /// </summary>
        /// <param name="request">The action request.</param>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The action result.</returns>
        public Task<CoordinateActionResult> GetCoordinateActionResult(CoordinateActionRequest request, DataInstance dataInstance, CancellationToken cancellationToken)
        {
            Throw.IfNull(request, nameof(request));
            Throw.IfNull(dataInstance, nameof(dataInstance));
            this.ResetSession(dataInstance);

            return DataAdapterExecutor.ExecuteAsync(() => this.GetCoordinateActionResultInternal(request, dataInstance, cancellationToken));
        }

        /// <summary>
        /// Sends telemetry data to the data source.
        /// </summary>
        /// <param name="telemetryData">The telemetry data.</param>
        public void TrackTelemetry(TelemetryData telemetryData)
        {
            Throw.IfNull(telemetryData, nameof(telemetryData));

            this.TrackTelemetryInternal(telemetryData);
        }

        /// <summary>
        /// Creates an identity of this adapter from its XML form.
        /// </summary>
        /// <param name="element">The XML element.</param>
        /// <returns>The identity, or <see langword="null"/> for an element the adapter does not know.</returns>
        public abstract Identity CreateIdentity(XElement element);

        /// <summary>
        /// Creates the connection information of the adapter's default data source.
        /// </summary>
        /// <returns>The connection information.</returns>
        public abstract ConnectionInfo CreateConnectionInfo();

        /// <summary>
        /// Completes the given connection information for this adapter.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <returns>The completed connection information.</returns>
        public virtual ConnectionInfo CreateConnectionInfo(ConnectionInfo connectionInfo)
        {
            return connectionInfo == null ? this.CreateConnectionInfo() : new AdapterConnectionInfo(connectionInfo, this.Id);
        }

        /// <summary>
        /// Gets the login providers of the adapter: by default, logging in with a user name and password.
        /// </summary>
        /// <returns>The login providers.</returns>
        public virtual IEnumerable<LoginProvider> GetLoginProviders()
        {
            return new LoginProvider[] { new UserLoginProvider() };
        }

        /// <summary>
        /// Gets the report settings of the adapter.
        /// </summary>
        /// <returns>The report settings.</returns>
        public abstract IReportSettings GetReportSettings();

        /// <summary>
        /// Gets the name of the data source.
        /// </summary>
        /// <returns>The name.</returns>
        public abstract string GetDataSourceName();

        /// <summary>
        /// Gets the title of the adapter.
        /// </summary>
        /// <returns>The title.</returns>
        public abstract string GetAdapterTitle();

        /// <summary>
        /// Gets the logging configuration for a connection.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="credential">The credential.</param>
        /// <param name="additionalLogInfo">Information to add to each log entry.</param>
        /// <param name="minimumLevel">The lowest level logged.</param>
        /// <returns>The logging information of the data source.</returns>
        public DataSourceLoggingInfo GetLoggingDataSourceInfo(ConnectionInfo connectionInfo, ICredential credential, IEnumerable<KeyValuePair<string, string>> additionalLogInfo, LogLevel minimumLevel)
        {
            additionalLogInfo = additionalLogInfo ?? Enumerable.Empty<KeyValuePair<string, string>>();

            return new DataSourceLoggingInfo
            {
                LoggerConfiguration = this.GetLoggerConfiguration(connectionInfo, credential, additionalLogInfo, minimumLevel),
                MetricsLoggerConfiguration = this.GetMetricsLoggerConfiguration(connectionInfo, credential, additionalLogInfo),
                AdditionalInfo = new KeyValuePairEnumerable<string, string>(this.GetDataSourceInfo(connectionInfo).Concat(additionalLogInfo).ToList()),
            };
        }

        /// <summary>
        /// Gets the logging configuration for a connection; none by default.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="credential">The credential.</param>
        /// <param name="additionalLogInfo">Information to add to each log entry.</param>
        /// <param name="minimumLevel">The lowest level logged.</param>
        /// <returns>The configuration, or <see langword="null"/>.</returns>
        protected virtual ILoggerConfiguration GetLoggerConfiguration(ConnectionInfo connectionInfo, ICredential credential, IEnumerable<KeyValuePair<string, string>> additionalLogInfo, LogLevel minimumLevel)
        {
            return null;
        }

        /// <summary>
        /// Gets the metrics logging configuration for a connection; none by default.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="credential">The credential.</param>
        /// <param name="additionalLogInfo">Information to add to each log entry.</param>
        /// <returns>The configuration, or <see langword="null"/>.</returns>
        protected virtual ILoggerConfiguration GetMetricsLoggerConfiguration(ConnectionInfo connectionInfo, ICredential credential, IEnumerable<KeyValuePair<string, string>> additionalLogInfo)
        {
            return null;
        }

        /// <summary>
        /// Gets the facts about the data source that log entries carry.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <returns>The data adapter ID and the data source address.</returns>
        protected IEnumerable<KeyValuePair<string, string>> GetDataSourceInfo(ConnectionInfo connectionInfo)
        {
            yield return KeyValuePair.Create("DataAdapterId", this.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));

            if (connectionInfo?.DataSourceUri != null)
            {
                yield return KeyValuePair.Create("DataSource", connectionInfo.DataSourceUri.ToString());
            }
        }

        /// <summary>
        /// Raises <see cref="ElementResultCompleted"/>.
        /// </summary>
        /// <param name="instance">The data instance.</param>
        /// <param name="instanceIdentity">The data instance identity.</param>
        /// <param name="isDefinitiveResult">Whether no later result follows.</param>
        /// <param name="newResult">The result.</param>
        /// <param name="success">Whether the request succeeded.</param>
        /// <param name="exception">The failure, if any.</param>
        protected void OnReportElementResultCompleted(DataInstance instance, Identity instanceIdentity, bool isDefinitiveResult, ReportElementResult newResult, bool success, Exception exception = null)
        {
            this.ElementResultCompleted?.Invoke(this, new ElementResultCompletedEventArgs(instance, instanceIdentity, isDefinitiveResult, newResult, success, exception));
        }

        /// <summary>
        /// Makes the given data instance the one the session belongs to; a new instance starts a
        /// new session with the instance's session timeout.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        protected void SetDataInstance(DataInstance dataInstance)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));

            lock (this.sessionLock)
            {
                if (this.session != null && dataInstance.Equals(this.sessionInstance))
                {
                    return;
                }

                this.session = dataInstance.SessionTimeout > TimeSpan.Zero ? new Session(dataInstance.SessionTimeout) : new Session();
                this.sessionInstance = dataInstance;
                this.session.Start();
            }
        }

        /// <summary>
        /// Gets the data instances; calls <see cref="GetDataInstancesInternalAsync"/> by default.
        /// </summary>
        /// <returns>The instances.</returns>
        protected virtual DataInstanceResult GetDataInstancesInternal()
        {
            return this.GetDataInstancesInternalAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the data instances; calls <see cref="GetDataInstancesInternal"/> by default.
        /// </summary>
        /// <returns>The instances.</returns>
        protected virtual Task<DataInstanceResult> GetDataInstancesInternalAsync()
        {
            return Task.FromResult(this.GetDataInstancesInternal());
        }

        /// <summary>
        /// Gets the elements of a data instance.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns>The elements.</returns>
        protected abstract ReportElementResult GetReportElements(DataInstance dataInstance);

        /// <summary>
        /// Gets the elements of a data instance.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="forceRefresh">Whether cached elements must be fetched again.</param>
        /// <returns>The elements.</returns>
        protected abstract ReportElementResult GetReportElements(DataInstance dataInstance, bool forceRefresh);

        /// <summary>
        /// Gets the elements of a data instance.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="forceRefresh">Whether cached elements must be fetched again.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The elements.</returns>
        protected abstract Task<ReportElementResult> GetReportElementsAsync(DataInstance dataInstance, bool forceRefresh, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the calendars of a data instance; calls <see cref="GetCalendarsInternalAsync"/> by default.
        /// </summary>
        /// <param name="instance">The data instance.</param>
        /// <returns>The calendars.</returns>
        protected virtual CalendarResult GetCalendarsInternal(DataInstance instance)
        {
            return this.GetCalendarsInternalAsync(instance).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the calendars of a data instance; calls <see cref="GetCalendarsInternal"/> by default.
        /// </summary>
        /// <param name="instance">The data instance.</param>
        /// <returns>The calendars.</returns>
        protected virtual Task<CalendarResult> GetCalendarsInternalAsync(DataInstance instance)
        {
            return Task.FromResult(this.GetCalendarsInternal(instance));
        }

        /// <summary>
        /// Gets values; calls <see cref="GetValuesInternalAsync"/> by default.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="request">The value request.</param>
        /// <param name="calendarResult">The calendars of the instance.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The values.</returns>
        protected virtual ReportValueResult GetValuesInternal(DataInstance dataInstance, ReportValueRequest request, CalendarResult calendarResult, CancellationToken cancellationToken)
        {
            return this.GetValuesInternalAsync(dataInstance, request, calendarResult, cancellationToken).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets values; calls <see cref="GetValuesInternal"/> by default.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="request">The value request.</param>
        /// <param name="calendarResult">The calendars of the instance.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The values.</returns>
        protected virtual Task<ReportValueResult> GetValuesInternalAsync(DataInstance dataInstance, ReportValueRequest request, CalendarResult calendarResult, CancellationToken cancellationToken)
        {
            return Task.FromResult(this.GetValuesInternal(dataInstance, request, calendarResult, cancellationToken));
        }

        /// <summary>
        /// Writes values; calls <see cref="SetValuesInternalAsync"/> by default.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="request">The request.</param>
        /// <param name="calendarResult">The calendars of the instance.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The result of the writing.</returns>
        protected virtual SetValuesResult SetValuesInternal(DataInstance dataInstance, SetValuesRequest request, CalendarResult calendarResult, CancellationToken cancellationToken)
        {
            return this.SetValuesInternalAsync(dataInstance, request, calendarResult, cancellationToken).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Writes values; calls <see cref="SetValuesInternal"/> by default.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="request">The request.</param>
        /// <param name="calendarResult">The calendars of the instance.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The result of the writing.</returns>
        protected virtual Task<SetValuesResult> SetValuesInternalAsync(DataInstance dataInstance, SetValuesRequest request, CalendarResult calendarResult, CancellationToken cancellationToken)
        {
            return Task.FromResult(this.SetValuesInternal(dataInstance, request, calendarResult, cancellationToken));
        }

        /// <summary>
        /// Gets the coordinates of a request whose values can be written.
        /// </summary>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="request">The request.</param>
        /// <param name="calendarResult">The calendars of the instance.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The writable coordinates.</returns>
        protected abstract ReportCoordinateResult GetWritableCoordinatesInternal(DataInstance dataInstance, ReportRequest request, CalendarResult calendarResult, CancellationToken cancellationToken);

        /// <summary>
        /// Runs a coordinate action; the adapter offers none by default.
        /// </summary>
        /// <param name="request">The action request.</param>
        /// <param name="dataInstance">The data instance.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The action result.</returns>
        protected virtual Task<CoordinateActionResult> GetCoordinateActionResultInternal(CoordinateActionRequest request, DataInstance dataInstance, CancellationToken cancellationToken)
        {
            throw new NotSupportedException($"The coordinate action '{request.ActionId}' is not supported.");
        }

        /// <summary>
        /// Validates a credential; calls <see cref="ValidateCredentialInternalAsync"/> by default.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <returns><see langword="true"/> if the credential is valid.</returns>
        protected virtual bool ValidateCredentialInternal(ICredential credential)
        {
            return this.ValidateCredentialInternalAsync(credential).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Validates a credential; calls <see cref="ValidateCredentialInternal"/> by default.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <returns><see langword="true"/> if the credential is valid.</returns>
        protected virtual Task<bool> ValidateCredentialInternalAsync(ICredential credential)
        {
            return Task.FromResult(this.ValidateCredentialInternal(credential));
        }

        /// <summary>
        /// Sends telemetry data to the data source.
        /// </summary>
        /// <param name="telemetryData">The telemetry data.</param>
        protected abstract void TrackTelemetryInternal(TelemetryData telemetryData);

        /// <summary>
        /// Checks the session of a data instance before an operation: a new instance starts a
        /// session, and an idle session that has timed out ends with a <see cref="SessionTimeoutException"/>.
        /// </summary>
        private void ResetSession(DataInstance dataInstance)
        {
            lock (this.sessionLock)
            {
                if (this.session == null || !dataInstance.Equals(this.sessionInstance))
                {
                    this.SetDataInstance(dataInstance);
                    return;
                }

                try
                {
                    this.session.Reset();
                }
                catch (SessionTimeoutException)
                {
                    // The next operation starts a new session.
                    this.session = null;
                    this.sessionInstance = null;
                    throw;
                }
            }
        }

        private void EndSession()
        {
            lock (this.sessionLock)
            {
                this.session = null;
                this.sessionInstance = null;
            }
        }

        /// <summary>
        /// A copy of a connection that names the adapter it was completed for.
        /// </summary>
        private sealed class AdapterConnectionInfo : ConnectionInfo
        {
            public AdapterConnectionInfo(ConnectionInfo info, int adapterId)
                : base(info, adapterId)
            {
            }
        }
    }
}
