/*
 * Wraps the data adapter manager and keeps, per data instance, the element result, the calendar
 * result with a calendar manager built from it, and the product features. Kept data counts only
 * while the instance's property values equal those it was retrieved for; GetOrAddEntry replaces an
 * entry whose values differ. Element requests for one instance are serialized through a keyed
 * async lock and counted so IsGettingElements can report them. Element results, whether returned
 * to a caller or handed over later through the manager's ElementResultCompleted event, pass
 * through SetElementResult, which raises ElementsLoaded only for a new result object. Calendar
 * results from direct calls and from CalendarResultCompleted both pass through SetCalendarResult.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Gives access to the data of the instances through the data adapter manager, and keeps per
    /// instance the elements, calendars and product features already retrieved.
    /// </summary>
    public class InstanceDataService : IInstanceDataService, IDataAccessCache
    {
        /// <summary>
        /// The data adapter manager that every call to the data adapter goes through.
        /// </summary>
        private readonly IDataAdapterManager dataAdapterManager;

        /// <summary>
        /// The data kept per instance.
        /// </summary>
        private readonly ConcurrentDictionary<DataInstance, InstanceDataEntry> instanceData =
            new ConcurrentDictionary<DataInstance, InstanceDataEntry>();

        /// <summary>
        /// Number of element requests running per instance.
        /// </summary>
        private readonly ConcurrentDictionary<DataInstance, int> runningElementRequests =
            new ConcurrentDictionary<DataInstance, int>();

        /// <summary>
        /// One lock per instance, so that concurrent element requests for an instance reach the
        /// data adapter once.
        /// </summary>
        private readonly KeyedAsyncLock<DataInstance> elementLocks = new KeyedAsyncLock<DataInstance>();

        /// <summary>
        /// The instances retrieved last.
        /// </summary>
        private DataInstanceResult instanceResult;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceDataService"/> class.
        /// </summary>
        /// <param name="dataAdapterManager">The data adapter manager.</param>
        public InstanceDataService(IDataAdapterManager dataAdapterManager)
        {
            // Handlers are attached before any call is made, so results the manager announces for
            // the first requests already reach the kept data.
            this.dataAdapterManager = Throw.IfNull(dataAdapterManager, nameof(dataAdapterManager));

            this.dataAdapterManager.CredentialsUpdated += this.DataAdapterManagerCredentialsUpdated;
            this.dataAdapterManager.GetElementsStarted += this.DataAdapterManagerGetElementsStarted;
            this.dataAdapterManager.ElementResultCompleted += this.DataAdapterManagerElementResultCompleted;
            this.dataAdapterManager.CalendarResultCompleted += this.DataAdapterManagerCalendarResultCompleted;
        }

        /// <inheritdoc />
        public event EventHandler<CredentialUpdatedEventArgs> CredentialsUpdated;

        /// <inheritdoc />
        public event EventHandler<DataInstanceEventArgs> GetElementsStarted;

        /// <inheritdoc />
        public event EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted;

        /// <inheritdoc />
        public event EventHandler<ElementsLoadedEventArgs> ElementsLoaded;

        /// <inheritdoc />
        public bool IsLoggedIn { get; private set; }

        /// <inheritdoc />
        public DataInstanceResult GetInstances()
        {
            return this.GetInstances(false);
        }

        /// <inheritdoc />
        public DataInstanceResult GetInstances(bool forceUpdate)
        {
            // A result without instances is not kept, so the next call asks again.
            if (forceUpdate || this.instanceResult == null)
            {
                var result = this.dataAdapterManager.GetInstances();
                // Comparing with false treats a null result and a null instance list like an empty
                // one; a forced update that comes back empty also drops the result kept before.
                this.instanceResult = result?.DataInstances.IsNullOrEmpty() == false ? result : null;
                return result;
            }

            return this.instanceResult;
        }

        /// <inheritdoc />
        public DataInstance GetInstance(Identity instanceIdentity)
        {
            Throw.IfNull(instanceIdentity, nameof(instanceIdentity));

            // Goes through the kept instances, asking the adapter only when none are kept; null
            // when there is no result.
            return this.GetInstances()?.GetInstance(instanceIdentity);
        }

        /// <inheritdoc />
        public DataInstance GetInstance(Identity instanceIdentity, IEnumerable<InstancePropertyValueIdentity> instanceProperties)
        {
            // The identity is checked by the overload called next.
            Throw.IfNull(instanceProperties, nameof(instanceProperties));

            // The values are set on a clone, so the instance kept in the result stays as it is.
            var dataInstance = this.GetInstance(instanceIdentity)?.ShallowClone();
            dataInstance?.SetPropertyValues(instanceProperties);
            return dataInstance;
        }

        /// <inheritdoc />
        public ReportElementResult GetElements(DataInstance dataInstance)
        {
            // Blocks the calling thread until the request is done, with the standard option and no
            // check whether kept elements are current.
            return this.GetElementsAsync(dataInstance, GetElementsOption.Standard, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, GetElementsOption getElementsOption, CancellationToken cancellationToken)
        {
            return this.GetElementsAsync(dataInstance, getElementsOption, false, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, GetElementsOption getElementsOption, bool checkIfElementsCurrent, CancellationToken cancellationToken)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));

            // The lock covers both the check of the kept elements and the adapter call, so a
            // second caller for the same instance waits and then, for a reusing option, gets the
            // result the first caller kept.
            using (await this.elementLocks.LockAsync(dataInstance).ConfigureAwait(false))
            {
                // Checked after the lock is gained, so a caller cancelled while waiting never
                // reaches the adapter.
                cancellationToken.ThrowIfCancellationRequested();

                // Only None, MostCurrent and InvalidateCache go to the data adapter when elements
                // are kept already; the other options reuse them.
                var cachedResult = this.GetEntry(dataInstance)?.ElementResult;
                if (cachedResult != null &&
                    getElementsOption != GetElementsOption.None &&
                    getElementsOption != GetElementsOption.MostCurrent &&
                    getElementsOption != GetElementsOption.InvalidateCache)
                {
                    if (!checkIfElementsCurrent)
                    {
                        return cachedResult;
                    }

                    // The adapter is asked whether the kept version is current; a null answer is
                    // taken as current, otherwise the request falls through to a new retrieval
                    // with the same option.
                    var modelInformation = await this.dataAdapterManager.GetModelInformationAsync(cachedResult.ElementsVersion, dataInstance).ConfigureAwait(false);
                    if (modelInformation == null || modelInformation.AreElementsCurrent)
                    {
                        return cachedResult;
                    }
                }

                // The count is raised before the adapter call and lowered in the finally block, so
                // a failed or cancelled request still ends its count.
                this.runningElementRequests.AddOrUpdate(dataInstance, 1, (instance, count) => count + 1);
                try
                {
                    var result = await this.dataAdapterManager.GetElementsAsync(dataInstance, getElementsOption, cancellationToken).ConfigureAwait(false);
                    // A null result is returned to the caller but not kept.
                    this.SetElementResult(dataInstance, result);
                    return result;
                }
                finally
                {
                    this.EndElementRequest(dataInstance);
                }
            }
        }

        /// <inheritdoc />
        public bool IsGettingElements(DataInstance dataInstance)
        {
            // A null instance or an instance without a running request gives false.
            return dataInstance != null && this.runningElementRequests.TryGetValue(dataInstance, out var count) && count > 0;
        }

        /// <inheritdoc />
        Task<ReportElementResult> IDataAccessCache.GetElementsAsync(DataInstance instance)
        {
            // Reads only the kept data and never calls the adapter; null when nothing is kept or
            // the property values differ.
            return Task.FromResult(this.GetEntry(instance)?.ElementResult);
        }

        /// <inheritdoc />
        public Task<CalendarResult> GetCalendarResultAsync(DataInstance instance)
        {
            return Task.FromResult(this.GetEntry(instance)?.CalendarResult);
        }

        /// <inheritdoc />
        public CalendarManager GetCalendarManager(DataInstance dataInstance)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));

            // This adds an entry when none exists or when the kept one was for other property
            // values.
            var entry = this.GetOrAddEntry(dataInstance);
            var calendarManager = entry.CalendarManager;
            if (calendarManager != null)
            {
                return calendarManager;
            }

            // The manager raises CalendarResultCompleted for this request too, which registers the
            // calendars of the entry.
            var calendarResult = entry.CalendarResult ?? this.dataAdapterManager.GetCalendarsAsync(dataInstance).GetAwaiter().GetResult();
            // When no calendars come back nothing is kept and null is returned, so the next call
            // asks again.
            if (calendarResult == null)
            {
                return null;
            }

            // If the completed event already kept this same result, SetCalendarResult reuses the
            // manager it built instead of building a second one.
            return this.SetCalendarResult(dataInstance, calendarResult);
        }

        /// <inheritdoc />
        public bool HasInstanceData(DataInstance dataInstance)
        {
            // True only when elements are kept for the same property values as the given instance.
            return this.GetEntry(dataInstance)?.ElementResult != null;
        }

        /// <inheritdoc />
        public async Task<ReportValueResult> GetValuesAsync(DataInstance dataInstance, ReportValueRequest reportValueRequest, DataAdapterOperationToken operationToken, CancellationToken cancellationToken)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));

            // The adapter's value call needs the calendars, so they are taken from the kept data
            // or retrieved and kept first.
            var calendarResult = await this.GetCalendarsAsync(dataInstance).ConfigureAwait(false);
            return await this.dataAdapterManager.GetValuesAsync(dataInstance, reportValueRequest, calendarResult, operationToken, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<SetValuesResult> SetValuesAsync(DataInstance dataInstance, SetValuesRequest request, CancellationToken cancellationToken)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));

            var calendarResult = await this.GetCalendarsAsync(dataInstance).ConfigureAwait(false);
            return await this.dataAdapterManager.SetValuesAsync(dataInstance, request, calendarResult, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public ReportCoordinateResult GetWritableCoordinates(DataInstance dataInstance, ReportRequest reportRequest, DataAdapterOperationToken operationToken, CancellationToken cancellationToken)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));

            // Blocks the calling thread while the calendars are retrieved.
            var calendarResult = this.GetCalendarsAsync(dataInstance).GetAwaiter().GetResult();
            return this.dataAdapterManager.GetWritableCoordinates(dataInstance, reportRequest, calendarResult, operationToken, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<InstanceProductFeatures> GetInstanceProductFeaturesAsync(DataInstance dataInstance)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));

            var entry = this.GetOrAddEntry(dataInstance);
            // Features are asked once per entry; two callers that arrive before the first answer
            // is kept both ask the adapter, and the later answer stays.
            if (!entry.ProductFeatures.HasValue)
            {
                entry.ProductFeatures = await this.dataAdapterManager.GetSupportedInstanceFeaturesAsync(dataInstance).ConfigureAwait(false);
            }

            return entry.ProductFeatures.Value;
        }

        /// <inheritdoc />
        public Task<InstanceProductFeatures> GetSupportedInstanceFeaturesAsync(DataInstance dataInstance)
        {
            // Unlike GetInstanceProductFeaturesAsync, this always asks the adapter and keeps
            // nothing.
            return this.dataAdapterManager.GetSupportedInstanceFeaturesAsync(dataInstance);
        }

        /// <inheritdoc />
        public void TrackTelemetry(TelemetryData telemetryData)
        {
            this.dataAdapterManager.TrackTelemetry(telemetryData);
        }

        /// <inheritdoc />
        public Task<bool> ValidateCredentialAsync()
        {
            return this.dataAdapterManager.ValidateCredentialAsync();
        }

        /// <inheritdoc />
        public string GetDataSourceName()
        {
            return this.dataAdapterManager.GetDataSourceName();
        }

        /// <inheritdoc />
        public string GetAdapterTitle()
        {
            return this.dataAdapterManager.GetAdapterTitle();
        }

        /// <inheritdoc />
        public void InvalidateCredential()
        {
            this.dataAdapterManager.InvalidateCredential();
        }

        /// <inheritdoc />
        public IReportSettings GetReportSettings()
        {
            return this.dataAdapterManager.GetAdapterReportSettings();
        }

        /// <inheritdoc />
        public void RetainValidInstanceData(IEnumerable<DataInstance> validInstances)
        {
            Throw.IfNull(validInstances, nameof(validInstances));

            // Null entries are dropped; instances are matched by their equality, not by property
            // values.
            var valid = new HashSet<DataInstance>(validInstances.Where(i => i != null));
            // The keys are copied with ToList before entries are removed from the dictionary.
            foreach (var dataInstance in this.instanceData.Keys.Where(i => !valid.Contains(i)).ToList())
            {
                this.instanceData.TryRemove(dataInstance, out _);
            }
        }

        /// <inheritdoc />
        public void CleanUpInstance(DataInstance dataInstance)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));

            // The kept data goes first, then the adapter's own data for the instance.
            this.instanceData.TryRemove(dataInstance, out _);
            this.dataAdapterManager.CleanUpInstance(dataInstance);
        }

        /// <inheritdoc />
        public void CleanUp(bool clearSharedCredentials)
        {
            // Clearing the kept instances as well makes the next GetInstances ask the adapter
            // again.
            this.instanceData.Clear();
            this.instanceResult = null;
            this.dataAdapterManager.CleanUp(clearSharedCredentials);
        }

        /// <summary>
        /// Gets the data kept for the instance, when it was kept for the same property values.
        /// </summary>
        private InstanceDataEntry GetEntry(DataInstance dataInstance)
        {
            if (dataInstance == null || !this.instanceData.TryGetValue(dataInstance, out var entry))
            {
                return null;
            }

            // An entry found for an equal instance with other property values is treated as
            // missing, so the caller retrieves the data again.
            return entry.DataInstance.ArePropertiesEqual(dataInstance) ? entry : null;
        }

        /// <summary>
        /// Gets the data kept for the instance; data kept for other property values is replaced.
        /// </summary>
        private InstanceDataEntry GetOrAddEntry(DataInstance dataInstance)
        {
            // A new entry holds a shallow clone, so later changes to the caller's instance do not
            // alter the recorded property values; a mismatched entry is replaced whole, dropping
            // its elements, calendars, manager and features.
            return this.instanceData.AddOrUpdate(
                dataInstance,
                instance => new InstanceDataEntry(instance.ShallowClone() ?? instance),
                (instance, entry) => entry.DataInstance.ArePropertiesEqual(instance) ? entry : new InstanceDataEntry(instance.ShallowClone() ?? instance));
        }

        /// <summary>
        /// Gets the calendars of the instance, from the kept data or else from the data adapter.
        /// </summary>
        private async Task<CalendarResult> GetCalendarsAsync(DataInstance dataInstance)
        {
            var calendarResult = this.GetEntry(dataInstance)?.CalendarResult;
            if (calendarResult != null)
            {
                return calendarResult;
            }

            // When the manager also announces this result through CalendarResultCompleted,
            // SetCalendarResult sees the same object and keeps one manager.
            calendarResult = await this.dataAdapterManager.GetCalendarsAsync(dataInstance).ConfigureAwait(false);
            if (calendarResult != null)
            {
                this.SetCalendarResult(dataInstance, calendarResult);
            }

            return calendarResult;
        }

        /// <summary>
        /// Keeps the calendars of the instance, with a calendar manager that holds them.
        /// </summary>
        private CalendarManager SetCalendarResult(DataInstance dataInstance, CalendarResult calendarResult)
        {
            var entry = this.GetOrAddEntry(dataInstance);
            // The lock keeps a direct call and the completed event from building two managers for
            // one entry; a manager is built when the result object is new or none exists yet.
            lock (entry)
            {
                if (!ReferenceEquals(entry.CalendarResult, calendarResult) || entry.CalendarManager == null)
                {
                    var calendarManager = new CalendarManager();
                    calendarManager.RegisterCalendars(calendarResult);
                    entry.CalendarResult = calendarResult;
                    entry.CalendarManager = calendarManager;
                }

                return entry.CalendarManager;
            }
        }

        /// <summary>
        /// Keeps the elements of the instance and tells the listeners when they are new.
        /// </summary>
        private void SetElementResult(DataInstance dataInstance, ReportElementResult elementResult)
        {
            if (dataInstance == null || elementResult == null)
            {
                return;
            }

            var entry = this.GetOrAddEntry(dataInstance);
            // The same result object coming back, for example once from GetElementsAsync and once
            // through ElementResultCompleted, is kept once and announced once.
            if (ReferenceEquals(entry.ElementResult, elementResult))
            {
                return;
            }

            entry.ElementResult = elementResult;
            // Raised on the calling thread; when reached from GetElementsAsync this happens while
            // the instance's element lock is held.
            this.ElementsLoaded?.Invoke(this, new ElementsLoadedEventArgs(dataInstance));
        }

        /// <summary>
        /// Counts down the element requests running for the instance.
        /// </summary>
        private void EndElementRequest(DataInstance dataInstance)
        {
            // A missing count is added as 0 and a present one is floored at 0; for example 2
            // becomes 1 and stays, while 1 becomes 0 and is removed below.
            var count = this.runningElementRequests.AddOrUpdate(dataInstance, 0, (instance, current) => Math.Max(current - 1, 0));
            if (count == 0)
            {
                // Removing a zero count keeps instances without running requests out of the
                // dictionary.
                this.runningElementRequests.TryRemove(dataInstance, out _);
            }
        }

        private void DataAdapterManagerCredentialsUpdated(object sender, CredentialUpdatedEventArgs e)
        {
            // Follows the latest credential event from the manager.
            this.IsLoggedIn = e.IsValid;
            this.CredentialsUpdated?.Invoke(this, e);
        }

        private void DataAdapterManagerGetElementsStarted(object sender, DataInstanceEventArgs e)
        {
            this.GetElementsStarted?.Invoke(this, e);
        }

        /// <summary>
        /// Elements that the data adapter hands over later, for example after a refresh of its own
        /// cache, replace the kept ones.
        /// </summary>
        private void DataAdapterManagerElementResultCompleted(object sender, ElementResultCompletedEventArgs e)
        {
            // Failed or empty results are not kept, yet listeners are told of every completion.
            if (e.Success && e.Result != null)
            {
                this.SetElementResult(e.Instance, e.Result);
            }

            this.ElementResultCompleted?.Invoke(this, e);
        }

        private void DataAdapterManagerCalendarResultCompleted(object sender, CalendarResultCompletedEventArgs e)
        {
            // Events without an instance or without calendars are ignored.
            if (e.Instance != null && e.CalendarResult != null)
            {
                this.SetCalendarResult(e.Instance, e.CalendarResult);
            }
        }

        /// <summary>
        /// The data kept for one instance.
        /// </summary>
        private sealed class InstanceDataEntry
        {
            public InstanceDataEntry(DataInstance dataInstance)
            {
                // GetOrAddEntry passes a clone here, so the stored property values stay as they
                // were at retrieval.
                this.DataInstance = dataInstance;
            }

            /// <summary>
            /// Gets the instance, with the property values that the data was retrieved for.
            /// </summary>
            public DataInstance DataInstance { get; }

            /// <summary>
            /// Null until elements are retrieved for the entry.
            /// </summary>
            public ReportElementResult ElementResult { get; set; }

            public CalendarResult CalendarResult { get; set; }

            /// <summary>
            /// Built from CalendarResult and replaced together with it inside the entry's lock.
            /// </summary>
            public CalendarManager CalendarManager { get; set; }

            /// <summary>
            /// Nullable so that features not yet asked for can be told apart from a retrieved
            /// value.
            /// </summary>
            public InstanceProductFeatures? ProductFeatures { get; set; }
        }
    }
}
