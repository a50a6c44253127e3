/*
 * Runs data adapter calls through one shared path: the calls go to ExecuteActionAsync, which
 * passes a callback to the action executer along with the adapter accessor, the client's adapter
 * id and the client. The executer supplies the adapter. The callback makes that adapter the active
 * one, rewires its element-completion event to this manager and, when asked, refreshes the shared
 * session's last-active time. Cancellation becomes a default result unless the caller chooses to
 * throw. Element and calendar results reach listeners through this class's own events, and
 * credential updates from the executer are relayed once subscribed. Members that use the
 * dataAdapter field directly rely on an earlier executed action having set it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public class DataAdapterManager : IDataAdapterManager
    {
        // An observable event that is fired when report element data is received.
        // Note: may fire before/during/after invocation of GetElementsInternalAsync.
        public event EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted;
        /// <summary>
        /// Raised from GetCalendarsAsync and again whenever an adapter reports a non-null element
        /// result, from which a calendar is derived.
        /// </summary>
        public event EventHandler<CalendarResultCompletedEventArgs> CalendarResultCompleted;        
        /// <summary>
        /// Raised before the adapter is asked for elements, so listeners see the start even if the
        /// request later fails.
        /// </summary>
        public event EventHandler<DataInstanceEventArgs> GetElementsStarted;
        /// <summary>
        /// Raised by relaying the executer's own credential event, and with false whenever CleanUp
        /// runs.
        /// </summary>
        public event EventHandler<CredentialUpdatedEventArgs> CredentialsUpdated;

        private readonly ISharedSessionService sharedSessionService;
        private readonly IDataAdapterClient client;
        private readonly IDataAdapterDefinitionProvider adapterDefinitionProvider;
        private readonly IDataAdapterActionExecuter actionExecuter;
        private readonly IDataAdapterAccessor adapterAccessor;

        /// <summary>
        /// Set to true by the first element completion from any adapter; it is readonly and never
        /// replaced, so it stays completed for the rest of this manager's life.
        /// </summary>
        private readonly TaskCompletionSource<bool> getElementsTaskCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// Guards the check-and-set in SubscribeToExecuterEvents so concurrent first calls cannot
        /// attach OnCredentialsUpdated twice.
        /// </summary>
        private readonly AsyncLock eventLock = new AsyncLock();

        /// <summary>
        /// The adapter most recently handed out by the executer; null before the first executed
        /// action and again after CleanUp.
        /// </summary>
        private DataAdapter dataAdapter;
        /// <summary>
        /// True while OnCredentialsUpdated is attached to actionExecuter.
        /// </summary>
        private bool executerEventSubscribed;

        // A constructor that creates a DataAdapterManager given the dependencies
        public DataAdapterManager(IDataAdapterClient client, IDataAdapterDefinitionProvider adapterDefinitionProvider, 
            ISharedSessionService sharedSessionService, IDataAdapterAccessor adapterAccessor, 
            IDataAdapterActionExecuter actionExecuter)
        {
            // Every dependency is null-checked here, before the client is configured below.
            this.client = Throw.IfNull(client, nameof(client));
            this.adapterDefinitionProvider = Throw.IfNull(adapterDefinitionProvider, nameof(adapterDefinitionProvider));
            this.sharedSessionService = Throw.IfNull(sharedSessionService, nameof(sharedSessionService));
            this.adapterAccessor = Throw.IfNull(adapterAccessor, nameof(adapterAccessor));
            this.actionExecuter = Throw.IfNull(actionExecuter, nameof(actionExecuter));

            // Done at construction so the client knows the available adapter ids and its
            // credential store before any action runs.
            client.SetSupportedDataAdapters(adapterAccessor.GetAvailableAdapterIds());
            client.SetPersistedCredentialStore(sharedSessionService);
        }

        // Cleans up resources and clears credentials.
        public void CleanUp(bool clearSharedCredentials)
        {
            // Passing true discards the current adapter and nulls the field, so the next action
            // takes a fresh adapter from the executer; the shared client credentials are cleared
            // only when asked.
            CleanUpInternal(clearSharedCredentials, true);
            adapterAccessor.CleanUp();
            actionExecuter.CleanUp();
            // Listeners are told credentials are gone before the relay from the executer is
            // detached.
            CredentialsUpdated?.Invoke(this, new CredentialUpdatedEventArgs(false));
            // Detaching resets the flag, so the next executed action subscribes again.
            UnsubscribeFromExecuterEvents();
        }

        // Cleans up temporary files created at the DataInstance level.
        public void CleanUpInstance(DataInstance dataInstance)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }
            // Needs an adapter set by an earlier action; the field is not null-checked here.
            dataAdapter.CleanUpInstance(dataInstance);
        }

        /// <summary>
        /// Called at the start of every ExecuteActionAsync; once the flag is set, repeat calls
        /// return without touching the event.
        /// </summary>
        private async Task SubscribeToExecuterEvents()
        {
            using (await eventLock.LockAsync().ConfigureAwait(false))
            {
                if (executerEventSubscribed)
                {
                    return;
                }

                actionExecuter.CredentialsUpdated += OnCredentialsUpdated;
                executerEventSubscribed = true;
            }
        }

        private void UnsubscribeFromExecuterEvents()
        {
            if (!executerEventSubscribed)
            {
                return;
            }

            actionExecuter.CredentialsUpdated -= OnCredentialsUpdated;
            executerEventSubscribed = false;
        }

        /// <summary>
        /// Forwards the executer's sender unchanged rather than this manager.
        /// </summary>
        private void OnCredentialsUpdated(object sender, CredentialUpdatedEventArgs e)
        {
            CredentialsUpdated?.Invoke(sender, e);
        }

        /// <summary>
        /// With resetDataAdapter false only the adapter's credentials are cleared and the adapter
        /// is kept; with true the adapter is cleaned up and dropped.
        /// </summary>
        private void CleanUpInternal(bool clearSharedCredentials, bool resetDataAdapter)
        {
            if (clearSharedCredentials)
            {
                client.CleanUp();
            }
            if (!resetDataAdapter)
            {
                // The null-conditional covers the case where no action has run yet.
                dataAdapter?.ClearCredentials();
                return;
            }
            dataAdapter?.CleanUp();
            dataAdapter = null;
        }

        // Gets the available instances from the data adapter.
        public DataInstanceResult GetInstances()
        {
            Logger.WriteVerbose("Obtaining instances from the data adapter");

            // Runs with handleLoginExceptionsOnly and updateSessionTimeout both false, blocking on
            // the result; the session is then marked active here instead, even when a swallowed
            // cancellation left the result null.
            DataInstanceResult result = ExecuteActionAsync(d => d.GetDataInstancesAsync(), false, false).GetAwaiter().GetResult();
            sharedSessionService.SetLastActive();
            return result;
        }

        // Gets the data source name from the data adapter.
        public string GetDataSourceName()
        {
            return dataAdapter.GetDataSourceName();
        }

        //Gets the data adapter's title.
        public string GetAdapterTitle()
        {
            // Resolved from the definition provider by the client's adapter id, without going
            // through the executer.
            int adapterId = client.GetDataAdapterId();
            return adapterDefinitionProvider.GetAdapterTitle(adapterId);
        }

        // Gets values asynchronously for a given data instance and report value request from the data adapter
        public async Task<ReportValueResult> GetValuesAsync(DataInstance dataInstance, ReportValueRequest reportValueRequest, 
            CalendarResult calendarResult, DataAdapterOperationToken operationToken, CancellationToken cancellationToken)
        {
            if (reportValueRequest == null)
            {
                throw new ArgumentNullException(nameof(reportValueRequest));
            }

            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            // Arguments mean: only login exceptions handled, session refreshed, cancellation
            // swallowed, so a cancelled read returns null instead of throwing.
            return await ExecuteActionAsync(async d =>
            {
                return await d.GetValuesAsync(dataInstance, reportValueRequest, calendarResult, cancellationToken).ConfigureAwait(false);
            }, true, true, false, false, operationToken).ConfigureAwait(false);
        }

        public async Task<SetValuesResult> SetValuesAsync(DataInstance dataInstance, SetValuesRequest request, CalendarResult calendarResult, CancellationToken cancellationToken)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));
            Throw.IfNull(request, nameof(request));


            // The short overload sets throwOnCancellation true, so a cancelled write surfaces as
            // an exception; login handling is not restricted and the session is refreshed.
            return await ExecuteActionAsync(async d =>
            {
                return await d.SetValuesAsync(dataInstance, request, calendarResult, cancellationToken).ConfigureAwait(false);
            },true).ConfigureAwait(false);
        }

        public ReportCoordinateResult GetWritableCoordinates(DataInstance dataInstance, ReportRequest reportRequest, 
            CalendarResult calendarResult, DataAdapterOperationToken operationToken, CancellationToken cancellationToken)
        {
            Throw.IfNull(dataInstance, nameof(dataInstance));
            Throw.IfNull(reportRequest, nameof(reportRequest));

            // The synchronous adapter call is wrapped in a task and blocked on; only login
            // exceptions are handled, cancellation yields null and the session is refreshed.
            return ExecuteAction(d => d.GetWritableCoordinates(dataInstance, reportRequest, calendarResult, cancellationToken), 
                true, false, operationToken);
        }

        public ReportElementResult GetElements(DataInstance dataInstance, GetElementsOption getElementsOption)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }
            // Blocks on the async path with no cancellation token.
            return GetElementsAsync(dataInstance, getElementsOption, CancellationToken.None).GetAwaiter().GetResult();
        }

        // Requests element data from the data adapter.
        // Handles DataAdapterException errors.
        public async Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, GetElementsOption getElementsOption, CancellationToken cancellationToken)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }
            return await GetElementsInternalAsync(dataInstance, getElementsOption, cancellationToken).ConfigureAwait(false);
        }

        private async Task<ReportElementResult> GetElementsInternalAsync(DataInstance dataInstance, GetElementsOption getElementsOption, CancellationToken cancellationToken)
        {
            GetElementsStarted?.Invoke(this, new DataInstanceEventArgs(dataInstance));
            Logger.WriteVerbose("Obtaining elements from the data adapter.");

            // Cache invalidation is requested only for GetElementsOption.InvalidateCache;
            // throwOnCancellation is true, so cancellation propagates rather than producing null.
            ReportElementResult result = await ExecuteActionAsync(d => { 
                return d.RetrieveReportElementsAsync(dataInstance, getElementsOption == GetElementsOption.InvalidateCache, cancellationToken); }, true).ConfigureAwait(false);

            // Since cancellation throws above, a null here means the adapter returned no result,
            // which is turned into ElementAccessException.
            return result ?? throw new ElementAccessException();
        }

        // Retrieves calendar information from the data adapter.
        // Handles DataAdapterException errors.
        // Returns null if no information is available.
        public async Task<CalendarResult> GetCalendarsAsync(DataInstance dataInstance)
        {
            // Calendar listeners are notified even when the result is null.
            var calendarResult = await ExecuteActionAsync(async d =>
            {
                // Uses the short overload with cancellation swallowed, so a cancelled request
                // yields null.
                return await d.GetCalendarsAsync(dataInstance).ConfigureAwait(false);
            }).ConfigureAwait(false);

            UpdateCalendarResult(dataInstance, calendarResult);
            return calendarResult;
        }

        // Logs telemetry data.
        public void TrackTelemetry(TelemetryData telemetryData)
        {
            // Like CleanUpInstance, requires an adapter set by an earlier action.
            dataAdapter.TrackTelemetry(telemetryData);
        }

        public IEnumerable<CoordinateAction> GetSupportedCoordinateActions()
        {
            // Looked up from the definition provider by adapter id; no adapter call and no session
            // refresh.
            return adapterDefinitionProvider.GetSupportedCoordinateActions(client.GetDataAdapterId());
        }

        public ProductFeatures GetSupportedFeatures()
        {
            return adapterDefinitionProvider.GetSupportedFeatures(client.GetDataAdapterId());
        }

        public async Task<InstanceProductFeatures> GetSupportedInstanceFeaturesAsync(DataInstance dataInstance)
        {
            // Only login exceptions are handled; the session is refreshed and cancellation yields
            // null.
            return await ExecuteActionAsync(d => d.GetSupportedInstanceFeaturesAsync(dataInstance), true, true).ConfigureAwait(false);
        }

        public IReportSettings GetAdapterReportSettings()
        {
            return adapterDefinitionProvider.GetReportSettings(client.GetDataAdapterId());
        }

        public async Task<ModelInformation> GetModelInformationAsync(Identity elementsVersionId, DataInstance dataInstance)
        {
            return await ExecuteActionAsync(
                async d =>
                {
                    // Uses the field rather than d; SetActiveAdapter assigned the executer's
                    // adapter to it just before this lambda was invoked.
                    return await dataAdapter.GetModelInformationAsync(elementsVersionId, dataInstance).ConfigureAwait(false);
                }, false, true).ConfigureAwait(false);
        }

        public async Task<bool> ValidateCredentialAsync()
        {
            // Fails before contacting the executer when there is no adapter or it holds no
            // credential.
            if (dataAdapter?.Credential == null)
            {
                throw new InvalidOperationException(@"No credential exists.");
            }

            Logger.WriteVerbose(@"Validating the data adapter's credential.");

            // The only call that asks for credential revalidation; a swallowed cancellation
            // returns false, the default for bool.
            return await ExecuteActionAsync(d => d.ValidateCredentialAsync(), 
                handleLoginExceptionsOnly: false, updateSessionTimeout: true, 
                throwOnCancellation: false, revalidateCredential: true).ConfigureAwait(false);
        }

        public void InvalidateCredential()
        {
            dataAdapter.InvalidateCredential();
        }

        private T ExecuteAction<T>(Func<DataAdapter, T> action)
        {
            return ExecuteAction(action, false);
        }

        /// <summary>
        /// Defaults: all exceptions handled by the executer, not just login ones, and the session
        /// refreshed on success.
        /// </summary>
        private Task<T> ExecuteActionAsync<T>(Func<DataAdapter, Task<T>> action, bool throwOnCancellation = false)
        {
            return ExecuteActionAsync(action, false, true, throwOnCancellation); 
        }

        private T ExecuteAction<T>(Func<DataAdapter, T> action, bool handleLoginExceptionsOnly, bool throwOnCancellation = false, DataAdapterOperationToken operationToken = null)
        {
            // StartNew on TaskScheduler.Current with no token runs the synchronous call as a task,
            // so it can share the async path; the caller then blocks on the result.
            Func<DataAdapter, Task<T>> func = d => System.Threading.Tasks.Task.Factory.StartNew(() => action(d), CancellationToken.None, 
                TaskCreationOptions.None, TaskScheduler.Current);

            return ExecuteActionAsync(func, handleLoginExceptionsOnly, true, throwOnCancellation, false, operationToken).GetAwaiter().GetResult();
        }

        private T ExecuteAction<T>(Func<DataAdapter, T> action, bool handleLoginExceptionsOnly, bool updateSessionTimeout, 
            bool throwOnCancellation, bool revalidateCredential = false, DataAdapterOperationToken operationToken = null)
        {
            Func<DataAdapter, Task<T>> func = d => System.Threading.Tasks.Task.Factory.StartNew(() => action(d), CancellationToken.None, 
                TaskCreationOptions.None, TaskScheduler.Current);

            return ExecuteActionAsync(func, handleLoginExceptionsOnly, updateSessionTimeout, throwOnCancellation, revalidateCredential, operationToken).GetAwaiter().GetResult();
        }

        private T ExecuteAction<T>(Func<DataAdapter, Task<T>> action, bool handleLoginExceptionsOnly, bool updateSessionTimeout, 
            bool throwOnCancellation, bool revalidateCredential = false, DataAdapterOperationToken operationToken = null)
        {
            return ExecuteActionAsync(action, handleLoginExceptionsOnly, updateSessionTimeout, throwOnCancellation, revalidateCredential, operationToken).GetAwaiter().GetResult();
        }

        private async Task<T> ExecuteActionAsync<T>(Func<DataAdapter, Task<T>> action, bool handleLoginExceptionsOnly, bool updateSessionTimeout, 
            bool throwOnCancellation = false, bool revalidateCredential = false, DataAdapterOperationToken operationToken = null)
        {
            // Subscribing first ensures credential updates the executer raises during this action
            // are relayed.
            await SubscribeToExecuterEvents().ConfigureAwait(false);
            // The executer supplies the adapter in args and receives the accessor, adapter id,
            // client, login-handling flag and operation token alongside the callback.
            return await actionExecuter.Execute(async (args) =>
            {
                var result = default(T);
                try
                {
                    // Done before invoking the action so field-based methods and element events
                    // refer to the adapter this call uses.
                    SetActiveAdapter(args.DataAdapter);
                    result = await action.Invoke(args.DataAdapter).ConfigureAwait(false);

                    // Reached only after the action succeeds, so a failed or cancelled action
                    // leaves the last-active time unchanged.
                    if(updateSessionTimeout)
                    {
                        sharedSessionService.SetLastActive();
                    }
                }
                catch (DataAdapterException ex) when (ex.InnerException is OperationCanceledException && !throwOnCancellation)
                {
                }
                catch (OperationCanceledException) when (!throwOnCancellation)
                {
                }

                return result;
            },adapterAccessor, client.GetDataAdapterId(), client, handleLoginExceptionsOnly, operationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Detaching from the previous adapter stops a replaced adapter's events from reaching
        /// listeners; if the same adapter is passed again, the -= then += leaves exactly one
        /// subscription.
        /// </summary>
        private void SetActiveAdapter(DataAdapter dataAdapter)
        {
            if (this.dataAdapter != null)
            {
                this.dataAdapter.ElementResultCompleted -= DataAdapterElementResultCompleted;
            }
            this.dataAdapter = dataAdapter;
            this.dataAdapter.ElementResultCompleted += DataAdapterElementResultCompleted;
        }

        private void DataAdapterElementResultCompleted(object sender, ElvaVio.Reporting.DataAdapter.ElementResultCompletedEventArgs e)
        {
            // Only the first completion completes the source; later ones skip it.
            if (!getElementsTaskCompletionSource.Task.IsCompleted)
            {
                getElementsTaskCompletionSource.TrySetResult(true);
            }

            if (e.NewResult != null)
            {
                // Only non-null results yield a calendar update, derived from the element result.
                UpdateCalendarResult(e.Instance, CalendarResult.FromElementResult(e.NewResult));
            }

            // Authentication failures are not forwarded as element results, though the calendar
            // update above still runs when NewResult is set; others are repackaged into this
            // namespace's event args with the original sender.
            if (!(e.Exception is AuthenticationException))
            {
                ElementResultCompleted?.Invoke(sender, new ElementResultCompletedEventArgs(e.IsDefinitiveResult, e.Instance, e.NewResult, e.Success, e.Exception));
            }
        }

        /// <summary>
        /// Single place CalendarResultCompleted is raised, always with this manager as sender.
        /// </summary>
        private void UpdateCalendarResult(DataInstance dataInstance, CalendarResult calendarResult)
        {
            CalendarResultCompleted?.Invoke(this, new CalendarResultCompletedEventArgs(calendarResult, dataInstance));
        }
    }
}
