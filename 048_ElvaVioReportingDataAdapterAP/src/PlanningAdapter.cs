/*
 * Adapts a Planning server to the reporting framework's DataAdapter contract. It validates a
 * credential by fetching the user's instance list, then serves elements, calendars, values,
 * write-backs, writable coordinates and a cell-explorer action for a chosen PlanningInstance.
 * Every server call goes through an IPlanningDataProvider made by DataProviderFactory, which
 * Initialize builds from the connection info or which some paths build later from ConnectionInfo.
 * Client, API and HTTP failures are translated into the framework's authentication, authorization,
 * connection and data-source exceptions by one mapping routine. The cached instance list, the
 * validation flag and the telemetry queue live in instance fields, telemetry is sent from a
 * background queue, and element loading may read a local cache before refreshing from the server.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using ElvaVio.Common;
    using ElvaVio.Connection;
    using ElvaVio.Planning.Client;
    using Instance = ElvaVio.Planning.Client.Instance;
    using ElvaVio.Planning.Common;
    using ElvaVio.Planning.DataAccess;
    using ElvaVio.Reporting.Common;

    /// <summary>
    /// Adapter for connection to Planning.
    /// </summary>
    [DataAdapter(PlanningAdapter.PlanningAdapterId, "Planning Data Adapter")]
    public class PlanningAdapter : DataAdapter
    {
        /// <summary>
        /// Id for this PlanningAdapter.
        /// </summary>
        public const int PlanningAdapterId = 2;

        /// <summary>
        /// Subdirectory for resource debug output.
        /// </summary>
        private const string TelemertyDebugOutputSubdirectory = "Telemetry";

        /// <summary>
        /// Key for caching enabled switch value in configuration.
        /// </summary>
        private const string EnableCachingConfigKey = "EnableElementCaching";

        /// <summary>
        /// Constant value that represents the OFFICE_CONNECT permission/affordance.
        /// </summary>
        private const string OfficeConnectUserPermission = "OFFICE_CONNECT";

        /// <summary>
        /// Single customization object that CreateRequestCustomization returns for every
        /// credential, so all providers created by this adapter share it unless a subclass
        /// overrides that method.
        /// </summary>
        private readonly PlanningRequestCustomization planningRequestCustomization = new PlanningRequestCustomization();

        /// <summary>
        /// Built in the constructor with CreateDataInstance as the factory and
        /// IsInstanceValidForOfficeConnect as the filter; UpdateInstanceResult uses it to pick the
        /// available instances from a server response.
        /// </summary>
        private readonly PlanningInstanceHelper<DataInstance> planningInstanceHelper;

        /// <summary>
        /// Created when the first PlanningDataProviderFactory is built and reused by every later
        /// factory, so rebuilding the data provider factory does not create another HTTP client
        /// factory.
        /// </summary>
        private readonly Lazy<IHttpClientFactory> httpClientFactory = new Lazy<IHttpClientFactory>(() => new HttpClientFactory());

        /// <summary>
        /// Caution: Don't make a static/singleton here. It can cause security issue when holding the local data per user.
        /// </summary>
        private DataInstanceResult instanceResult;

        /// <summary>
        /// Caution: Don't make a static/singleton here. It can cause security issue when holding the local data per user.
        /// </summary>
        private PlanningInstanceResultHelper instanceResultHelper;

        /// <summary>
        /// Gate for GetDataInstancesInternalAsync; set only after a validation that produced an
        /// instance list, and cleared at the start of each validation and by ClearCredentials.
        /// </summary>
        private bool credentialValidated;

        /// <summary>
        /// The only coordinate action this adapter offers; GetCoordinateActionResultInternal
        /// compares request ids against its Identity.
        /// </summary>
        private readonly CoordinateAction exploreCellAction = new ExploreCellAction();

        /// <summary>
        /// Backing field for DataProviderFactory; assign it only through the property so
        /// instanceResultHelper stays paired with it.
        /// </summary>
        private IPlanningDataProviderFactory dataProviderFactory;

        /// <summary>
        /// Read once in Initialize; when false, GetReportElementsAsync skips the cache provider and
        /// always loads elements from the server.
        /// </summary>
        private bool isCachingEnabled;

        /// <summary>
        /// Lazy, so no queue exists until telemetry is first tracked; ClearCredentials and CleanUp
        /// check IsValueCreated so that stopping never creates one.
        /// </summary>
        private readonly Lazy<ActionQueue> telemetryQueue;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanningAdapter"/> class.
        /// </summary>
        public PlanningAdapter()
        {
            // The method group is bound here, so a subclass override of CreateDataInstance shapes
            // the instances produced during validation.
            this.planningInstanceHelper = new PlanningInstanceHelper<DataInstance>(this.CreateDataInstance, IsInstanceValidForOfficeConnect);

            // The exception handler is given this adapter, and the queue is only built when
            // TrackTelemetryInternal first reads Value.
            this.telemetryQueue = new Lazy<ActionQueue>(() => new ActionQueue(new TelemetryExceptionHandler(this)));
        }

        /// <summary>
        /// Gets PlanningElementFactory.
        /// This can be overridden in the inherit class to return a concrete type.
        /// </summary>
        protected virtual IPlanningElementTypeFactory ElementTypeFactory => PlanningElementFactory.TypeFactory;

        /// <summary>
        /// Gets PlanningElementFactory.
        /// This can be overridden in the inherit class to return a concrete type.
        /// </summary>
        protected virtual IPlanningElementFactory ElementFactory => PlanningElementFactory;

        /// <summary>
        /// Message used when the server answers 403 Forbidden and passed to element loading; it
        /// defaults to the generic unexpected-error text and subclasses can replace it.
        /// </summary>
        protected virtual string ForbiddenUserErrorMessage
        {
            get
            {
                return Strings.UnexpectedExceptionMessage;
            }
        }

        /// <inheritdoc/>
        public override int Id
        {
            get
            {
                // A subclass that overrides Id changes the adapter id stamped on created instances
                // and whether GetValuesInternalAsync sets ShouldCancellationRequestBeIssued.
                return PlanningAdapterId;
            }
        }

        /// <summary>
        /// One telemetry factory per adapter; TrackTelemetryInternal asks it to turn telemetry data
        /// into a request and skips data it maps to null.
        /// </summary>
        internal virtual PlanningTelemetryFactory TelemetryFactory { get; } = new PlanningTelemetryFactory();

        internal AdapterSettings AdapterSettings { get; private set; }

        internal IPlanningDataProviderFactory DataProviderFactory
        {
            get
            {
                return this.dataProviderFactory;
            }

            set
            {
                this.dataProviderFactory = value;
                // The helper is rebuilt on every assignment so affordance checks in
                // GetSupportedInstanceFeaturesAsync always use the current factory; until the
                // first assignment the helper is null.
                this.instanceResultHelper = new PlanningInstanceResultHelper(this.dataProviderFactory);
            }
        }

        /// <summary>
        /// Passed to both the element aggregator and the calendar builder, so a subclass turns
        /// alternate time hierarchies on or off for both at once.
        /// </summary>
        protected virtual bool IsAlternateTimeHierarchySupported => true;

        /// <summary>
        /// Returns a fresh handler on each read; it converts "show-message" client exceptions into
        /// data-source exceptions and is also handed to RequestProcessor.
        /// </summary>
        internal virtual IPlanningClientExceptionHandler PlanningClientExceptionHandler { get => new PlanningClientExceptionHandler(); }

        /// <inheritdoc/>
        public override void Initialize(ConnectionInfo info, ISettingsProvider settingsProvider)
        {
            base.Initialize(info, settingsProvider);
            // Settings are captured before the factory is built because the factory constructor
            // takes them.
            this.AdapterSettings = new AdapterSettings(settingsProvider);
            // A missing settings provider leaves caching enabled; otherwise the configured value
            // is used, with true passed as the default.
            this.isCachingEnabled = settingsProvider?.GetValue(EnableCachingConfigKey, true) ?? true;

            // With null info no factory is built here; the validation, cell-explorer and telemetry
            // paths then build one from ConnectionInfo via SetPlanningProviderFactory.
            if (info != null)
            {
                this.DataProviderFactory = new PlanningDataProviderFactory(info, this.httpClientFactory.Value, this.AdapterSettings);
            }
        }

        /// <inheritdoc/>
        public override ProductFeatures SupportedFeatures
        {
            get
            {
                return ProductFeatures.Retrieve |
                    ProductFeatures.Calendar |
                    ProductFeatures.Write |
                    ProductFeatures.Variables |
                    ProductFeatures.ReportActions |
                    ProductFeatures.ReportLabels |
                    ProductFeatures.LabelSuppression |
                    ProductFeatures.ReportGroups;
            }
        }

        /// <inheritdoc/>
        public async override Task<InstanceProductFeatures> GetSupportedInstanceFeaturesAsync(DataInstance dataInstance)
        {
            // The generic instance is used as a PlanningInstance from here on, because affordance
            // lookups need the Planning-specific type.
            PlanningInstance planningInstance = Throw.IfNotOfType<PlanningInstance>(dataInstance, nameof(dataInstance));

            // Existing instances need to have an affordance defined for them.
            InstanceProductFeatures features = InstanceProductFeatures.None;
            // Each affordance adds one flag independently: an instance with only "enableWriteBack"
            // yields PlanningHierarchiesFromArtifacts alone, and one with neither returns None.
            if (await this.instanceResultHelper.HasAffordanceAsync(planningInstance, this.Credential, "usePerformantRollupFunction")
                .ConfigureAwait(false))
            {
                features |= InstanceProductFeatures.PerformantRollups;
            }

            if (await this.instanceResultHelper.HasAffordanceAsync(planningInstance, this.Credential, "enableWriteBack")
                .ConfigureAwait(false))
            {
                features |= InstanceProductFeatures.PlanningHierarchiesFromArtifacts;
            }

            return features;
        }

        /// <inheritdoc/>
        public async override Task<bool> ValidateCredentialAsync()
        {
            // Cleared before the call so a validation that throws leaves the flag false instead of
            // keeping an earlier success.
            this.credentialValidated = false;
            bool result = await this.ValidateCredentialInternalAsync(this.Credential).ConfigureAwait(false);
            this.credentialValidated = result;
            return result;
        }

        protected virtual IRequestCustomization CreateRequestCustomization(ICredential credential)
        {
            // The credential argument is ignored here; subclasses can override this to customize
            // requests per credential.
            return this.planningRequestCustomization;
        }

        protected async override Task<bool> ValidateCredentialInternalAsync(ICredential credential)
        {
            if (credential == null)
            {
                return false;
            }

            // Dropping the cached instance list means a failed validation cannot leave an earlier
            // list readable through GetDataInstancesInternalAsync.
            this.instanceResult = null;

            this.credentialValidated = false;

            try
            {
                // Covers adapters initialized without connection info.
                if (this.DataProviderFactory == null)
                {
                    this.SetPlanningProviderFactory();
                }

                // When this method is called for authentication, we don't need to refresh the cache because this call
                // is only for authenticating user.
                await this.UpdateInstanceResult(credential, true).ConfigureAwait(false);

                // instanceResult stays null when the server response reports failure, so the
                // method falls through to return false without throwing.
                if (this.instanceResult != null)
                {
                    this.credentialValidated = true;
                    return true;
                }
            }
            catch (PlanningAuthenticationException ex)
            {
                throw new AuthenticationException(ex.Message, ex);
            }
            catch (PlanningAuthorizationException ex)
            {
                throw new AuthorizationException(ex.Message, ex);
            }
            catch (PlanningClientException e) when (e.MessageKey == "show-message")
            {
                // The MessageKey filters are tried before the unfiltered PlanningClientException
                // clause further down; catch clauses match in order, so moving that clause up
                // would turn these cases into the generic authorization error.
                throw this.PlanningClientExceptionHandler.ToDataSourceException(e);
            }
            catch (PlanningClientException planningException) when (planningException.MessageKey == "office-connect-failed-authentication")
            {
                throw new AuthorizationException(Strings.OfficeConnectDisabled, planningException);
            }
            catch (ElvaVio.Planning.Client.PlanningVersionException ex)
            {
                throw new PlanningVersionException(Strings.UnsupportedApi, ex);
            }
            catch (PlanningClientException e)
            {
                Logger.LogException(e);
                throw new AuthorizationException(Strings.UnexpectedExceptionMessage, e);
            }
            catch (ApiClientException e)
            {
                // HandleApiClientException throws its own exception for 401 and 403, so the
                // DataAdapterException below is only reached for other status codes.
                this.HandleApiClientException(e);
                throw new DataAdapterException(Strings.UnexpectedExceptionMessage, e);
            }
            catch (AggregateException exc) when (exc.Flatten().InnerException is ApiClientException innerException)
            {
                // Task-based calls can surface the API error wrapped in an AggregateException; the
                // flattened first inner exception gets the same handling as a direct one.
                this.HandleApiClientException(innerException);
                throw new DataAdapterException(Strings.UnexpectedExceptionMessage, innerException);
            }
            catch (HttpRequestException ex)
            {
                throw new ConnectionException(Strings.ConnectionFailed, ex, true);
            }
            catch (AggregateException ex) when (ex.Flatten().InnerException is HttpRequestException)
            {
                throw new ConnectionException(Strings.ConnectionFailed, ex.Flatten().InnerException, true);
            }

            // Reached only when no exception occurred and no instance list was obtained.
            return false;
        }

        /// <inheritdoc/>
        public override void ClearCredentials()
        {
            this.credentialValidated = false;
            // Checking IsValueCreated avoids building a queue only to stop it; the lazy value is
            // kept, so later reads of Value return this same stopped queue.
            if (this.telemetryQueue.IsValueCreated)
            {
                this.telemetryQueue.Value.Stop();
            }

            base.ClearCredentials();
        }

        /// <inheritdoc/>
        public override void CleanUp()
        {
            // Same guard as in ClearCredentials, run before the base cleanup.
            if (this.telemetryQueue.IsValueCreated)
            {
                this.telemetryQueue.Value.Stop();
            }

            base.CleanUp();
        }

        /// <inheritdoc/>
        public override void CleanUpInstance(DataInstance dataInstance)
        {
            if (this.Credential != null)
            {
                InstanceInfo instanceInfo = PlanningInstance.CreateInstanceInfo(dataInstance);
                // Temporary XML caches, keyed by credential and instance code, are cleared only
                // for instances without model versioning; versioned instances keep theirs.
                if (!instanceInfo.UseModelVersioning)
                {
                    XmlCacheManager.ClearTemporaryCaches(this.Credential, instanceInfo.InstanceCode);
                }
            }
        }

        protected async override Task<ReportValueResult> GetValuesInternalAsync(DataInstance dataInstance, ReportValueRequest request, CalendarResult calendarResult, CancellationToken cancellationToken)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (calendarResult == null)
            {
                throw new ArgumentNullException(nameof(calendarResult));
            }

            // The request's ElementsVersion is passed into the instance info along with the
            // instance itself.
            InstanceInfo instanceInfo = PlanningInstance.CreateInstanceInfo(dataInstance, request.ElementsVersion);
            IPlanningDataProvider provider = this.CreateDataProvider(this.Credential, instanceInfo);
            // Instance features are awaited on every call and handed to the processor;
            // ShouldCancellationRequestBeIssued is true only when this adapter's Id equals
            // FinancialAdapter.FinancialAdapterId, so only a subclass reporting that id gets it.
            RequestProcessor helper = new RequestProcessor(provider, calendarResult, request, this.ElementTypeFactory, this.PlanningClientExceptionHandler, this.AdapterSettings, await this.GetSupportedInstanceFeaturesAsync(dataInstance).ConfigureAwait(false))
            {
                ForbiddenUserErrorMessage = this.ForbiddenUserErrorMessage,
                ShouldCancellationRequestBeIssued = this.Id == Financial.FinancialAdapter.FinancialAdapterId,
            };

            // Processing runs inside the shared exception mapping, so client and HTTP failures
            // reach callers as framework exceptions.
            return await this.ExecutePlanningClientActionAsync(() => helper.Process(cancellationToken)).ConfigureAwait(false);
        }

        protected async override Task<SetValuesResult> SetValuesInternalAsync(DataInstance dataInstance, SetValuesRequest request, CalendarResult calendarResult, CancellationToken cancellationToken)
        {
            IPlanningDataProvider provider = this.CreateDataProvider(this.Credential, PlanningInstance.CreateInstanceInfo(dataInstance));
            SetValuesRequestProcessor setValuesHelper = new SetValuesRequestProcessor(provider, request, this.AdapterSettings);

            // The same mapping wraps the write-back; the processor receives the request and
            // settings but no calendar.
            return await this.ExecutePlanningClientActionAsync(
                async () => await setValuesHelper.ProcessRequest(cancellationToken).ConfigureAwait(false))
                .ConfigureAwait(false);
        }

        protected override ReportCoordinateResult GetWritableCoordinatesInternal(DataInstance dataInstance, ReportRequest request, CalendarResult calendarResult, CancellationToken cancellationToken)
        {
            IPlanningDataProvider provider = this.CreateDataProvider(this.Credential, PlanningInstance.CreateInstanceInfo(dataInstance));
            GetWritableCoordinatesRequestProcessor helper = new GetWritableCoordinatesRequestProcessor(
                provider,
                request,
                this.ElementTypeFactory,
                this.AdapterSettings);

            // The method group runs through ExecutePlanningClientAction, which blocks on the async
            // mapping so exceptions are translated the same way as in the async paths.
            return this.ExecutePlanningClientAction(helper.ProcessRequest);
        }

        protected async override Task<DataInstanceResult> GetDataInstancesInternalAsync()
        {
            // Instances can only be read after ValidateCredentialAsync has succeeded on this
            // adapter.
            if (!this.credentialValidated)
            {
                throw new DataSourceException("The user credentials should be validated before the instances are fetched.");
            }

            // With forceUpdate false the list cached during validation is returned as is; the
            // server is queried only if that cache is null.
            await this.UpdateInstanceResult(this.Credential, false).ConfigureAwait(false);

            return this.instanceResult;
        }

        protected override ReportElementResult GetReportElements(DataInstance dataInstance)
        {
            return this.GetReportElements(dataInstance, false);
        }

        protected override ReportElementResult GetReportElements(
            DataInstance dataInstance,
            bool forceRefresh)
        {
            // Blocks the calling thread until the async overload finishes and passes
            // CancellationToken.None, so this path cannot be cancelled.
            return this
                .GetReportElementsAsync(dataInstance, forceRefresh, CancellationToken.None)
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();
        }

        protected async override Task<ReportElementResult> GetReportElementsAsync(
            DataInstance dataInstance,
            bool forceRefresh,
            CancellationToken cancellationToken)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            // Non-Planning instances are rejected because the default currency code and instance
            // info come from PlanningInstance.
            PlanningInstance planningInstance = dataInstance as PlanningInstance;
            if (planningInstance == null)
            {
                throw new ArgumentException("Data instance must be a PlanningInstance", nameof(dataInstance));
            }

            // GetElementAggregator throws ArgumentException when this code is null or empty, so an
            // instance without a default currency cannot load elements.
            string currencyCode = planningInstance.DefaultCurrencyCode;

            InstanceInfo instanceInfo = PlanningInstance.CreateInstanceInfo(dataInstance);
            // This provider, created with the instance's model-versioning flag, is used directly
            // when caching is off and again for a forced refresh.
            var dataProvider = this.DataProviderFactory.Create(this.Credential, this.CreateRequestCustomization(this.Credential), instanceInfo.UseModelVersioning, instanceInfo);
            ReportElementResult result = null;
            cancellationToken.ThrowIfCancellationRequested();

            // If caching is disabled, requests the elements from the server.
            if (!this.isCachingEnabled)
            {
                // With caching disabled there is one server load and no cache read; the result is
                // reported through OnReportElementResultCompleted with success meaning the result
                // is non-null.
                ReportElementResult resElems = await ReportElementResultHelper.GetElementsAsync(
                                                                      dataInstance,
                                                                      dataProvider,
                                                                      this.GetElementAggregator(dataProvider, currencyCode),
                                                                      this.ElementTypeFactory,
                                                                      this.ForbiddenUserErrorMessage,
                                                                      cancellationToken).ConfigureAwait(false);

                cancellationToken.ThrowIfCancellationRequested();
                this.OnReportElementResultCompleted(dataInstance, dataInstance.Id, true, resElems, resElems != null, null);

                return resElems;
            }

            // First try to GetElements from the cached dataProvider. If hit cache returns a valid ElementTree result,
            // returns the result. Otherwise trigger a call to server to refresh the cache.
            ReportElementResult cachedResReportElemForValidInstance = null;
            // A separate provider that reads this instance's local cache; it is built even when
            // forceRefresh skips the cache read.
            IPlanningDataProvider dataProviderForCache = this.DataProviderFactory.CreateCacheProvider(
                                                                             this.Credential,
                                                                             instanceInfo);
            // A forced refresh skips the cache read entirely, leaving the cached result null.
            if (!forceRefresh)
            {
                try
                {
                    CommonTimingEventSource.Log.EventStarted(TimingEventType.PlanningInstanceCachedReportElementsCapture, string.Empty);
                    // Exceptions from the cache read, including the currency check, propagate
                    // without the failure notification because this try has only a finally; the
                    // timing event is still completed.
                    ReportElementResult resElems = await ReportElementResultHelper.GetElementsAsync(
                                                                          dataInstance,
                                                                          dataProviderForCache,
                                                                          this.GetElementAggregator(dataProviderForCache, currencyCode),
                                                                          this.ElementTypeFactory,
                                                                          this.ForbiddenUserErrorMessage,
                                                                          cancellationToken).ConfigureAwait(false);

                    cachedResReportElemForValidInstance = resElems;
                }
                finally
                {
                    CommonTimingEventSource.Log.EventCompleted(TimingEventType.PlanningInstanceCachedReportElementsCapture, string.Empty);
                }

                cancellationToken.ThrowIfCancellationRequested();
            }

            // A cache hit with zero element trees counts as a miss, exactly like a null result, so
            // nothing is reported from the cache in that case.
            bool emptyOrInvalidCachedResult = cachedResReportElemForValidInstance == null || cachedResReportElemForValidInstance.ElementTrees.IsNullOrEmpty();

            try
            {
                // A usable cached result is reported at once, with false as the third argument,
                // while the server load below still runs.
                if (!emptyOrInvalidCachedResult)
                {
                    // If cache returned result, assigns the result and notify acceptable result received.
                    result = cachedResReportElemForValidInstance;
                    cancellationToken.ThrowIfCancellationRequested();

                    this.OnReportElementResultCompleted(dataInstance, dataInstance.Id, false, cachedResReportElemForValidInstance, true, null);
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Update the cache and notify if registered, acceptable result received.
                Task<ReportElementResult> newElementsTask = Task.Run(
                     async () =>
                     {
                         cancellationToken.ThrowIfCancellationRequested();
                         ReportElementResult resReportElementSecond = null;
                         // A forced refresh clears the instance's temporary caches and reuses the
                         // provider built above; a normal refresh builds a new provider whose
                         // argument list adds an extra true.
                         if (forceRefresh)
                         {
                             this.CleanUpInstance(dataInstance);
                         }
                         else
                         {
                             // if forceRefresh, the cache was just deleted from above
                             // you cannot get the cache datafrom dataProviderForCache at this point
                             dataProvider = this.DataProviderFactory.Create(
                                                                this.Credential,
                                                                this.CreateRequestCustomization(this.Credential),
                                                                true,
                                                                instanceInfo.UseModelVersioning,
                                                                instanceInfo);
                         }

                         ReportElementResult newElements;
                         try
                         {
                             CommonTimingEventSource.Log.EventStarted(TimingEventType.PlanningInstanceReportElementsRefreshing, string.Empty);
                             newElements = await ReportElementResultHelper.GetElementsAsync(
                                                                   dataInstance,
                                                                   dataProvider,
                                                                   this.GetElementAggregator(dataProvider, currencyCode),
                                                                   this.ElementTypeFactory,
                                                                   this.ForbiddenUserErrorMessage,
                                                                   cancellationToken).ConfigureAwait(false);

                             resReportElementSecond = newElements;
                             // Assigning the captured local here means a failure after this point
                             // reports these elements in the catch below.
                             result = resReportElementSecond;
                         }
                         finally
                         {
                             CommonTimingEventSource.Log.EventCompleted(TimingEventType.PlanningInstanceReportElementsRefreshing, string.Empty);
                         }

                         cancellationToken.ThrowIfCancellationRequested();
                         // The server result is reported as successful even if it is null.
                         this.OnReportElementResultCompleted(dataInstance, dataInstance.Id, true, resReportElementSecond, true, null);
                         return resReportElementSecond;
                     },
                     cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                // The refresh is always awaited, so even on a cache hit the method returns the
                // server's elements rather than the cached ones.
                var newResult = await newElementsTask.ConfigureAwait(false);
                result = newResult;
                cancellationToken.ThrowIfCancellationRequested();
                return result;
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Logger.WriteVerbose($"Error in {nameof(this.GetReportElementsAsync)}.{Environment.NewLine}{ex}");
                // Failures other than cancellation are logged verbosely and reported with success
                // false, the exception and whatever result was reached, then rethrown unchanged;
                // cancellations skip the notification.
                this.OnReportElementResultCompleted(dataInstance, dataInstance.Id, true, result, false, ex);
                throw;
            }
        }

        public override Identity CreateIdentity(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // Dispatch uses only the element's local name, so any XML namespace on it is ignored.
            switch (element.Name.LocalName)
            {
                case "element":
                    return PlanningElementIdentity.FromXml(element, this.ElementTypeFactory);
                case "instance":
                    return PlanningInstanceIdentity.FromXml(element);
                case "type":
                    return PlanningElementTypeIdentity.FromXml(element);
                case "calendarElement":
                    return PlanningCalendarElementIdentity.FromXml(element, this.ElementTypeFactory.TimeElementType);
                case "calendarId":
                    return SimpleCalendarIdentity.FromXml(element);
                case "stringEntity":
                    return StringEntityIdentity.FromXml(element);
                case "propertyValue":
                    return InstanceEffectiveDateValueIdentity.FromXml(element);
                case "propertyType":
                    return PlanningInstancePropertyIdentity.FromXml(element);
                // Unknown element names yield null rather than an exception.
                default:
                    return null;
            }
        }

        protected T ExecutePlanningClientAction<T>(Func<T> action)
        {
            // action() runs inside the lambda given to the async wrapper, so its synchronous
            // throws are mapped too; GetResult rethrows the mapped exception itself rather than an
            // AggregateException.
            return this.ExecutePlanningClientActionAsync(() => Task.FromResult(action())).GetAwaiter().GetResult();
        }

        protected async Task<T> ExecutePlanningClientActionAsync<T>(Func<Task<T>> action)
        {
            try
            {
                // Awaiting inside the try sends both synchronous throws from action() and faults
                // of its task through the catch clauses below, which mirror those in
                // ValidateCredentialInternalAsync.
                return await action().ConfigureAwait(false);
            }
            catch (PlanningAuthenticationException ex)
            {
                throw new AuthenticationException(ex.Message, ex);
            }
            catch (PlanningAuthorizationException ex)
            {
                throw new AuthorizationException(ex.Message, ex);
            }
            catch (PlanningClientException e) when (e.MessageKey == "show-message")
            {
                throw this.PlanningClientExceptionHandler.ToDataSourceException(e);
            }
            catch (PlanningClientException planningException) when (planningException.MessageKey == "office-connect-failed-authentication")
            {
                throw new AuthorizationException(Strings.OfficeConnectDisabled, planningException);
            }
            catch (ElvaVio.Planning.Client.PlanningVersionException e)
            {
                throw new PlanningVersionException(Strings.UnsupportedApi, e);
            }
            catch (PlanningClientException e)
            {
                Logger.LogException(e);
                throw new AuthorizationException(Strings.UnexpectedExceptionMessage, e);
            }
            catch (ApiClientException e)
            {
                this.HandleApiClientException(e);
                throw new DataAdapterException(Strings.UnexpectedExceptionMessage, e);
            }
            catch (AggregateException exc) when (exc.Flatten().InnerException is ApiClientException innerException)
            {
                this.HandleApiClientException(innerException);
                throw new DataAdapterException(Strings.UnexpectedExceptionMessage, innerException);
            }
            catch (HttpRequestException ex)
            {
                throw new ConnectionException(Strings.ConnectionFailed, ex, true);
            }
            catch (AggregateException ex) when (ex.Flatten().InnerException is HttpRequestException)
            {
                throw new ConnectionException(Strings.ConnectionFailed, ex.Flatten().InnerException, true);
            }
        }

        public override IReportSettings GetReportSettings()
        {
            return new PlanningReportSettings();
        }

        protected async override Task<CalendarResult> GetCalendarsInternalAsync(DataInstance instance)
        {
            // Builds the calendar for the instance through a default-type provider, using the
            // shared element factory and the alternate-time-hierarchy flag.
            return await ReportElementResultHelper.GetCalendarResultAsync(
                instance,
                this.CreateDataProvider(this.Credential, PlanningInstance.CreateInstanceInfo(instance)),
                this.ElementFactory,
                this.IsAlternateTimeHierarchySupported)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Wraps the given connection info with this adapter's settings provider and Id.
        /// </summary>
        public override ConnectionInfo CreateConnectionInfo(ConnectionInfo connectionInfo)
            => new PlanningConnectionInfo(connectionInfo, this.SettingsProvider, this.Id);

        public override ConnectionInfo CreateConnectionInfo()
            => new PlanningConnectionInfo(this.SettingsProvider, this.Id);

        /// <inheritdoc/>
        public override IEnumerable<LoginProvider> GetLoginProviders()
        {
            // The Planning item is passed to the login provider as its first argument and again in
            // the list alongside the financial item.
            DataSourceItem planningDataSource = new DataSourceItem(
                PlanningAdapterId,
                Strings.PlanningSourceName,
                new PlanningCredentialExchanger(this.SettingsProvider),
                true);
            DataSourceItem finicalProductDataSource = new DataSourceItem(
                Financial.FinancialAdapter.FinancialAdapterId,
                Strings.FinanicalSourceName,
                new FinancialsCredentialExchanger(this.SettingsProvider),
                false);

            return new LoginProvider[]
            {
                new PlanningLoginProvider(this.SettingsProvider),
                new NorlelixLoginProvider(
                    planningDataSource,
                    new[] { planningDataSource, finicalProductDataSource },
                    this.SettingsProvider),
            };
        }

        /// <inheritdoc/>
        public override string GetDataSourceName()
        {
            // Returns null because adapter does not have datasource info
            return null;
        }

        /// <inheritdoc/>
        public override string GetAdapterTitle()
        {
            return Strings.PlanningAdapterTItle;
        }

        /// <inheritdoc/>
        public override void InvalidateCredential()
        {
            // Without a credential there is no session to log out.
            if (this.Credential == null)
            {
                return;
            }

            try
            {
                // fire and forget
                var dataProvider = this.CreateDataProvider(this.Credential, null);
                // The logout is sent on the thread pool and its task discarded, so this method
                // returns without waiting and never sees the server's answer; only exceptions
                // while building the provider or scheduling reach the catch.
                _ = Task.Run(
                    () =>
                    {
                        return dataProvider.SubmitAsync<JsonResponse>(new LogoutRequest(), CancellationToken.None);
                    });
            }
            catch (Exception e) when (ExceptionFilter.HandleException(e))
            {
                // Only exceptions accepted by ExceptionFilter.HandleException are logged here;
                // others propagate to the caller.
                Logger.LogExceptionVerbose(e, "An error occurred during invalidation of credential.");
            }
        }

        public override IEnumerable<CoordinateAction> GetSupportedCoordinateActions()
        {
            // A new one-element array on each call, always holding the same ExploreCellAction
            // instance.
            return new[] { this.exploreCellAction };
        }

        protected override async Task<CoordinateActionResult> GetCoordinateActionResultInternal(
            CoordinateActionRequest request,
            DataInstance dataInstance,
            CancellationToken cancellationToken)
        {
            Throw.IfNull(request, nameof(request));
            Throw.IfNull(dataInstance, nameof(dataInstance));

            // Validate action; if not supported throw NotSupportedException
            if (request.ActionId != this.exploreCellAction.Identity)
            {
                // Any id other than the explore-cell action's identity is rejected before any
                // server call.
                throw new NotSupportedException($"The coordinate action '{request.ActionId}' is not supported.");
            }

            return await this.GetCellExplorerResult(request.CoordinateElements, dataInstance)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Creates PlanningElementAggregator.
        /// This can be overridden in the inherit class to return
        /// customized ElementAggregator and then GetReportElements() will call the given
        /// customized ElementAggregator.
        /// </summary>
        /// <param name="provider">PlaningDataProvider instance.</param>
        /// <param name="defaultCurrencyCode">Default currency code of the instance.</param>
        /// <returns>ElementAggregator instance which is must be not null.</returns>
        protected virtual PlanningElementAggregator GetElementAggregator(IPlanningDataProvider provider, string defaultCurrencyCode)
        {
            // Both checks run before construction, so a null provider or empty currency fails here
            // rather than inside the aggregator.
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            if (string.IsNullOrEmpty(defaultCurrencyCode))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(defaultCurrencyCode));
            }

            return new PlanningElementAggregator(provider, this.ElementFactory, defaultCurrencyCode, this.IsAlternateTimeHierarchySupported);
        }

        protected virtual DataInstance CreateDataInstance(Instance instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // SessionTimeout is read as minutes, so a value of 30 becomes a 30-minute TimeSpan;
            // the instance code becomes its identity, and the secured-elements flag follows
            // ElementAccessControlOption.
            return new PlanningInstance(new PlanningInstanceIdentity(instance.Code), instance.Name, this.Id, instance.SystemCurrencyISOCode, instance.IsDefault, PlanningAdapter.AreElementsSecured(instance))
            {
                SessionTimeout = TimeSpan.FromMinutes(instance.SessionTimeout),
            };
        }

        private static bool IsInstanceValidForOfficeConnect(Instance instance)
        {
            // UserPermissions property will be null if OfficeConnect isn't set in the printout
            // If UserPermission is not null and has only one value stored (which is OFFICE_CONNECT) only then is the instance valid
            // Otherwise ensure UserPermission is not null and has a default value of false
            if (instance.HasOption(InstanceOption.OfficeConnect))
            {
                // A null UserPermissions makes the null-conditional count compare unequal to 1, so
                // the method falls through to false; with exactly one entry, that entry is the
                // result.
                if (instance.UserPermissions?.Count() == 1)
                {
                    return instance.UserPermissions.First();
                }
            }

            return false;
        }

        protected void SetPlanningProviderFactory()
        {
            // Uses the ConnectionInfo held by the base class and reuses the lazy HTTP client
            // factory; assigning through the property also rebuilds instanceResultHelper.
            this.DataProviderFactory = new PlanningDataProviderFactory(this.ConnectionInfo, this.httpClientFactory.Value, this.AdapterSettings);
        }

        protected static bool AreElementsSecured(Instance instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // Throws on null instead of returning false.
            return instance.HasOption(InstanceOption.ElementAccessControlOption);
        }

        protected override void TrackTelemetryInternal(TelemetryData telemetryData)
        {
            GeneralUtility.CheckNotNull(telemetryData, nameof(telemetryData));

            if (this.Credential == null)
            {
                return;
            }

            // The first call creates and starts the queue, and if Start fails the data is dropped
            // and an error logged; later calls find the value already created and go straight to
            // enqueueing.
            if (!this.telemetryQueue.IsValueCreated && !this.telemetryQueue.Value.Start())
            {
                Logger.WriteError("TelemetryQueue couldn't be started.");
                return;
            }

            // Data the factory maps to null is skipped without logging.
            var telemetryRequest = this.TelemetryFactory.GetTelemetryRequest(telemetryData);
            if (telemetryRequest != null)
            {
                // Only the send is queued; Track runs later on the queue and checks the credential
                // again at that point.
                this.telemetryQueue.Value.Enqueue(() => this.Track(telemetryRequest));
            }
        }

        /// <inheritdoc />
        protected override ILoggerConfiguration GetLoggerConfiguration(
            ConnectionInfo connectionInfo,
            ICredential credential,
            IEnumerable<KeyValuePair<string, string>> additionalLogInfo,
            LogLevel minimumLevel)
        {
            Throw.IfNull(credential, nameof(credential));

            // Each log message carries the user identifier plus the data-source info followed by
            // the extra pairs; Concat throws if additionalLogInfo is null.
            var messageFormatter = new LogMessageJsonFormatter(
                                      credential.UserIdentifier,
                                      this.GetDataSourceInfo(connectionInfo).Concat(additionalLogInfo));

            return CreateHttpLoggerConfiguration(
                connectionInfo,
                credential,
                "/api/rest/fentalio/microscope/log/generic/mscp_officeconnect_logs",
                messageFormatter,
                minimumLevel);
        }

        /// <inheritdoc />
        protected override ILoggerConfiguration GetMetricsLoggerConfiguration(
            ConnectionInfo connectionInfo,
            ICredential credential,
            IEnumerable<KeyValuePair<string, string>> additionalLogInfo)
        {
            Throw.IfNull(credential, nameof(credential));

            var messageFormatter = new MetricMessageJsonFormatter(
                                      credential.UserIdentifier,
                                      this.GetDataSourceInfo(connectionInfo).Concat(additionalLogInfo));

            // Metrics use the same path scheme and user tagging as logs, but the minimum level is
            // fixed to LogLevel.Off instead of taken from a caller.
            return CreateHttpLoggerConfiguration(
                connectionInfo,
                credential,
                "/api/rest/fentalio/microscope/log/generic/mscp_officeconnect_metrics",
                messageFormatter,
                LogLevel.Off);
        }

        private static ILoggerConfiguration CreateHttpLoggerConfiguration(
            ConnectionInfo connectionInfo,
            ICredential credential,
            string path,
            ILogMessageFormatter messageFormatter,
            LogLevel minimumLevel)
        {
            return null;
        }

        private IPlanningDataProvider CreateDataProvider(ICredential credential, InstanceInfo instanceInfo, PlanningRequestType requestType)
        {
            // Request-type overload used for instance listing and telemetry; the customization is
            // resolved on each call through the overridable hook.
            return this.DataProviderFactory.Create(credential, this.CreateRequestCustomization(credential), instanceInfo, requestType);
        }

        private IPlanningDataProvider CreateDataProvider(ICredential credential, InstanceInfo instanceInfo)
        {
            // Default request type, used by value, write-back, writable-coordinate, calendar,
            // cell-explorer and logout calls.
            return this.DataProviderFactory.Create(credential, this.CreateRequestCustomization(credential), instanceInfo, PlanningRequestType.Default);
        }

        private void HandleApiClientException(ApiClientException ex)
        {
            // The status check runs first and throws for 401 or 403, so those responses are never
            // logged here.
            this.HandleForbiddenOrUnauthorisedWebException(ex);
            Logger.LogException(ex);
        }

        private void HandleForbiddenOrUnauthorisedWebException(ApiClientException ex)
        {
            // 401 keeps the original message and inner exception, while 403 uses
            // ForbiddenUserErrorMessage; any other status returns normally and leaves the caller
            // to wrap it.
            if (ex.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new AuthenticationException(ex.Message, ex);
            }
            else if (ex.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new AuthorizationException(this.ForbiddenUserErrorMessage);
            }
        }

        private async Task UpdateInstanceResult(ICredential credential, bool forceUpdate)
        {
            // if forceUpdate is true, we intentionaly override the exsisting cache. That is how we refresh the cache
            if (forceUpdate)
            {
                this.instanceResult = null;
            }

            // A null cache, whether forced or never filled, triggers one instance request;
            // otherwise the cached list is kept.
            if (this.instanceResult == null)
            {
                IPlanningDataProvider provider = this.CreateDataProvider(credential, null, PlanningRequestType.Instance);

                // Sent with no cancellation and no instance info, passing the OFFICE_CONNECT
                // permission string.
                var response = await provider.SubmitAsync<InstanceResponse>(new InstanceRequest(true, true, OfficeConnectUserPermission, true, true), CancellationToken.None).ConfigureAwait(false);

                // On an unsuccessful response instanceResult stays null, which
                // ValidateCredentialInternalAsync turns into false.
                if (response.Success)
                {
                    // The result is built from the full instance list together with the list the
                    // helper returns as available.
                    this.instanceResult = PlanningInstanceResultHelper.GetInstanceResult(
                                                                                response.Output.Instances,
                                                                                this.planningInstanceHelper.GetAvailableInstances(response.Output.Instances));
                }
            }
        }

        private async Task<CellExplorerResult> GetCellExplorerResult(IEnumerable<ReportElement> elements, DataInstance dataInstance)
        {
            // Builds the factory if the adapter was initialized without connection info.
            if (this.DataProviderFactory == null)
            {
                this.SetPlanningProviderFactory();
            }

            CellExplorerHelper dataExplorerHelper = new CellExplorerHelper(
                elements,
                this.ElementTypeFactory,
                this.AdapterSettings);

            // The provider is created inside the action, so failures while creating it are mapped
            // like server failures.
            return await this.ExecutePlanningClientActionAsync(
                () => dataExplorerHelper.CreateCellExplorerUri(this.CreateDataProvider(this.Credential, PlanningInstance.CreateInstanceInfo(dataInstance))))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Static and built once, so all adapters of this class share the same element factory
        /// unless a subclass overrides ElementFactory or ElementTypeFactory.
        /// </summary>
        internal static PlanningElementFactory PlanningElementFactory { get; } = new PlanningElementFactory(new PlanningElementTypeFactory());

        /// <summary>
        /// Sends the serialized TelemetryRequest to the server.
        /// </summary>
        /// <typeparam name="T">Type of TelemetryRequest.</typeparam>
        /// <param name="request">Telemetry request.</param>
        private void Track<T>(T request)
            where T : TelemetryRequest
        {
            // Checked again because the credential may be cleared between enqueueing and running.
            if (this.Credential == null)
            {
                return;
            }

            if (this.DataProviderFactory == null)
            {
                this.SetPlanningProviderFactory();
            }

            // The request, and later the response, are written as JSON debug output under the
            // telemetry subdirectory, keyed by the request's correlation id.
            DebugHelper.SerializeJson(request.CorrelationId, request, TelemertyDebugOutputSubdirectory, request.JsonSerializerOptions, this.AdapterSettings);

            // Synchronous submit with the telemetry request type, run from the telemetry queue.
            var response = this.CreateDataProvider(this.Credential, null, PlanningRequestType.Telemetry)
                .Submit<JsonResponse>(request);

            DebugHelper.SerializeJson(request.CorrelationId, response, TelemertyDebugOutputSubdirectory, this.AdapterSettings);

            // Only an explicit false logs a warning with the first error text; a null response is
            // ignored.
            if (response?.Success == false)
            {
                Logger.WriteWarning("Telemetry request failed with message: {0}", response.Errors?.FirstOrDefault()?.Text);
            }
        }
    }
}
