/*
 * Wraps one data instance and an instance data provider into a session that the controller uses to
 * fetch report elements, values, settings and instances. Most calls pass the current DataInstance
 * to the provider. The session keeps an IsValid flag. The flag becomes true when the instance is
 * replaced, and false on Close or when fetching elements fails or returns no trees. Provider
 * element events are subscribed in the constructor, filtered to this session's instance and
 * re-raised with the session as sender until CleanUp detaches them.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public class DataSession : IDataInstanceStateProvider
    {
        /// <summary>
        /// Backing field; it is null only until the constructor assigns the first instance, which
        /// is why the setter uses null-conditional access.
        /// </summary>
        private DataInstance dataInstance;
        public DataInstance DataInstance 
        { 
            get => dataInstance;
            set
            {
                // An assignment is skipped only when both ids match and the properties compare
                // equal. For example, the same Id with one changed property still goes ahead. A
                // null current instance never counts as unchanged, because the ?? false turns the
                // property check into false.
                var instanceIdsAreEqual = dataInstance?.Id == value?.Id;
                if (instanceIdsAreEqual && (dataInstance?.ArePropertiesEqual(value) ?? false))
                {
                    return;
                }

                var args = new InstanceChangedEventArgs<DataInstance>(dataInstance, value);
                // Subscribers see the old and the new instance and may cancel; a canceled change
                // leaves both the instance and IsValid as they were.
                DataInstanceChanging(this, args);
                if (args.IsCanceled)
                {
                    return;
                }

                // A newly accepted instance starts valid again, even if the previous one was
                // closed or had failed.
                IsValid = true;
                dataInstance = value;
            }
        }
        public IInstanceDataProvider DataProvider { get; }
        /// <summary>
        /// Both values are computed on every read for whatever instance is current, so they follow
        /// instance changes without any caching.
        /// </summary>
        public CalendarManager CalendarManager => DataProvider.GetCalendarManager(DataInstance);
        public bool HasData => DataProvider.IsLoggedIn && DataProvider.HasInstanceData(DataInstance);
        public event EventHandler<DataInstanceEventArgs> GetElementsStarted;
        public event EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted;
        /// <summary>
        /// Requires the provider to also implement IInstanceElementsProvider; otherwise the cast
        /// throws InvalidCastException, as it also does in the constructor's event wiring.
        /// </summary>
        public bool IsGettingElements => ((IInstanceElementsProvider)DataProvider).IsGettingElements(DataInstance);
        /// <summary>
        /// The empty delegate keeps the setter's direct invocation from throwing when nothing is
        /// subscribed.
        /// </summary>
        public event EventHandler<InstanceChangedEventArgs<DataInstance>> DataInstanceChanging = delegate { };

        public DataSession(DataInstance dataInstance, IInstanceDataProvider instanceDataProvider)
        {
            if (dataInstance is null)
                throw new ArgumentNullException(nameof(dataInstance));

            DataProvider = instanceDataProvider ?? throw new ArgumentNullException(nameof(instanceDataProvider));
            // The session stores a clone rather than the caller's object, falling back to the
            // original if ShallowClone returns null. This goes through the setter and raises
            // DataInstanceChanging before any outside handler can be attached.
            DataInstance = dataInstance.ShallowClone() ?? dataInstance;
            AddEventHandlers();
        }

        public void SetNewInstance(DataInstance newInstance, System.Collections.Generic.IEnumerable<InstancePropertyValueIdentity> propertyValues)
        {
            if (newInstance is null)
                throw new ArgumentNullException(nameof(newInstance));

            // The property values are applied to the clone before it goes through the setter, so
            // the change check and the event see the final instance.
            var clone = newInstance.ShallowClone();
            clone.SetPropertyValues(propertyValues);
            // Only the clone is touched; the current instance stays as it is when the change is
            // skipped or canceled.
            DataInstance = clone;
        }

        /// <summary>
        /// True after construction and after every accepted instance change. Close sets it false,
        /// as do a failed element fetch and any element result for this instance that has no
        /// element trees.
        /// </summary>
        public virtual bool IsValid { get; private set; } = true;

        public void Close()
        {
            // Only clears the flag; the provider subscriptions stay in place until CleanUp.
            IsValid = false;
        }

        public ReportElementResult GetElements()
        {
            return GetElements(GetElementsOption.Standard);
        }

        public ReportElementResult GetElements(GetElementsOption getElementsOption)
        {
            // Blocks the calling thread until the async fetch finishes; the ConfigureAwait(false)
            // calls keep continuations off the caller's synchronization context, which matters
            // when the caller blocks like this.
            return GetElementsAsync(getElementsOption, CancellationToken.None).GetAwaiter().GetResult();
        }

        public async Task<ReportElementResult> GetElementsAsync(GetElementsOption getElementsOption, CancellationToken cancellationToken)
        {
            return await GetElementsAsync(getElementsOption, false, cancellationToken).ConfigureAwait(false);
        }

        public async Task<ReportElementResult> GetElementsAsync(GetElementsOption getElementsOption, bool checkIfElementsCurrent, CancellationToken cancellationToken)
        {
            // Data source and element access failures mark the session invalid, whether thrown
            // directly or as the first inner exception of a flattened AggregateException, and are
            // rethrown with their stack intact. Any other exception leaves IsValid unchanged.
            try
            {
                var result = await ((IInstanceElementsProvider)DataProvider).GetElementsAsync(DataInstance, getElementsOption, checkIfElementsCurrent, cancellationToken).ConfigureAwait(false);
                // A null result, null ElementTrees or an empty sequence all mark the session
                // invalid, but the result itself is still returned to the caller.
                IsValid = result?.ElementTrees?.Any() ?? false;
                return result;
            }
            catch(DataSourceException)
            {
                IsValid = false;
                throw;
            }
            catch (AggregateException aex) when (aex.Flatten().InnerException is DataSourceException)
            {
                IsValid = false;
                throw;
            }
            catch (ElementAccessException)
            {
                IsValid = false;
                throw;
            }
            catch (AggregateException aex) when (aex.Flatten().InnerException is ElementAccessException)
            {
                IsValid = false;
                throw;
            }
        }

        public ElvaVio.Reporting.DataAdapter.DataInstanceResult GetInstances()
        {
            // Needs the provider to implement IGetInstancesProvider; the cast throws
            // InvalidCastException otherwise.
            return ((ElvaVio.OfficeConnect.Reporting.Services.Common.IGetInstancesProvider)this.DataProvider).GetInstances();
        }

        public string GetDataSourceName()
        {
            return DataProvider.GetDataSourceName();
        }

        public string GetAdapterTitle()
        {
            return DataProvider.GetAdapterTitle();
        }

        public async Task<bool> CheckSessionAsync()
        {
            return await DataProvider.ValidateCredentialAsync().ConfigureAwait(false);
        }

        public void TrackTelemetry(TelemetryData telemetryData)
        {
            DataProvider.TrackTelemetry(telemetryData);
        }

        public async Task<InstanceProductFeatures> GetSupportedInstanceFeaturesAsync()
        {
            return await this.DataProvider.GetSupportedInstanceFeaturesAsync(this.DataInstance).ConfigureAwait(false);
        }
        public IReportSettings GetReportSettings()
        {
            return this.DataProvider.GetReportSettings();
        }

        public async Task<ReportValueResult> GetValuesAsync(ReportValueRequest request, DataAdapterOperationToken operationToken, CancellationToken cancellationToken)
        {
            return await this.DataProvider.GetValuesAsync(this.DataInstance, request, operationToken, cancellationToken).ConfigureAwait(false);
        }

        internal ReportCoordinateResult GetWritableCoordinates(ReportRequest request, DataAdapterOperationToken operationToken, CancellationToken cancellationToken)
        {
            return this.DataProvider.GetWritableCoordinates(this.DataInstance, request, operationToken, cancellationToken);
        }

        /// <summary>
        /// Detaches the handlers added in the constructor; until then the provider's events keep a
        /// reference to this session and keep forwarding to it.
        /// </summary>
        internal void CleanUp()
        {
            DisconnectEventHandler();
        }

        private void AddEventHandlers()
        {
            ((IInstanceElementsProvider)DataProvider).GetElementsStarted += InstanceDataProviderGetElementsStarted;
            ((IInstanceElementsProvider)DataProvider).ElementResultCompleted += InstanceDataProviderElementResultCompleted;
        }

        private void DisconnectEventHandler()
        {
            ((IInstanceElementsProvider)DataProvider).GetElementsStarted -= InstanceDataProviderGetElementsStarted;
            ((IInstanceElementsProvider)DataProvider).ElementResultCompleted -= InstanceDataProviderElementResultCompleted;
        }

        private void InstanceDataProviderElementResultCompleted(object sender, ElementResultCompletedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // The provider may report on other instances; only events whose instance equals the
            // current one update IsValid and are re-raised.
            if (e.Instance.Equals(DataInstance))
            {
                // Same rule as the direct fetch: no element trees means invalid.
                IsValid = e.Result?.ElementTrees?.Any() ?? false;
                this.ElementResultCompleted?.Invoke(this, e);
            }
        }

        private void InstanceDataProviderGetElementsStarted(object sender, DataInstanceEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            if (e.Instance.Equals(DataInstance))
            {
                // Re-raised with this session as sender, so subscribers can tell which session the
                // event belongs to.
                this.GetElementsStarted?.Invoke(this, e);
            }
        }
    }
}
