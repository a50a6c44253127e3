using ElvaVio;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Provides management of a report session.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// One session per process, created on first access; Lazy with default mode makes creation
        /// thread-safe.
        /// </summary>
        private static readonly Lazy<Session> activeSession = new Lazy<Session>();

        /// <summary>
        /// Returns a session for the current context.
        /// </summary>
        public static Session ActiveSession => activeSession.Value;

        private readonly object taskCompletionSourceLock = new object();
        private readonly object calendarLock = new object();

        /// <summary>
        /// Null until Initialize runs; IsInitialized and CheckInitializationState both rely on
        /// this, so it must never be reset to null.
        /// </summary>
        private Lazy<DataAdapterManager>? adapterManager;
        /// <summary>
        /// Pairs the calendar manager with the instance it was built for, so a change of current
        /// instance makes the cached manager stale.
        /// </summary>
        private (DataInstance Instance, CalendarManager Manager) calendarManager;
        private TaskCompletionSource<ReportElementResult>? getElementsTaskCompletionSource;
        /// <summary>
        /// Set while calendars are being fetched synchronously so that OnCalendarResultCompleted
        /// ignores the result raised by that same fetch.
        /// </summary>
        private bool initializingCalendarManager;

        private DataInstance? dataInstance;
        private ReportElementResult? reportElementResult;

        /// <summary>
        /// Handles an authentication status change event in the form of an event object <paramref name="e"/>.
        /// </summary>
        public event EventHandler<AuthenticationStatusChangedEventArgs>? AuthenticationStatusChanged;

        /// <summary>
        /// Gets the data adapter manager for the session.
        /// </summary>
        /// <returns>A <see cref="DataAdapterManager"/> object containing the adapter manager for the session.</returns>
        public DataAdapterManager DataAdapterManager
        {
            get
            {
                this.CheckInitializationState();
                return adapterManager!.Value;
            }
        }

        /// <summary>
        /// Gets the current data instance.
        /// </summary>
        /// <returns>A <see cref="DataInstance"/> object containing the current data instance.</returns>
        public DataInstance CurrentInstance
        {
            get
            {
                this.CheckInitializationState();
                return this.dataInstance!;
            }
        }

        /// <summary>
        /// Handles a document manager in the form of an object.
        /// </summary>
        /// <returns>A <see cref="DocumentManager"/> object containing the document manager.</returns>
        public DocumentManager DocumentManager { get; }= new DocumentManager();

        /// <summary>
        /// Retrieves a list of data instances that the user has access to.
        /// </summary>
        /// <returns>A <see cref="DataInstanceResult"/> object containing a list of data instances that the user has access to.</returns>
        public DataInstanceResult GetInstances()
        {
            this.CheckInitializationState();
            return this.adapterManager!.Value.GetInstances();
        }

        /// <summary>
        /// Returns a <see cref="CalendarManager"/> for the current data instance.
        /// </summary>
        public CalendarManager CalendarManager
        {
            get
            {
                // Valid only if a manager exists and was built for the current instance; a null
                // stored instance counts as invalid.
                bool ValidCalendarManager() => calendarManager.Manager != null && (calendarManager.Instance?.Equals(this.CurrentInstance) ?? false);

                this.CheckInitializationState();

                // If we don't have a valid calendar manager, then we need to create a new one.
                if (!ValidCalendarManager())
                {
                    // Double-checked locking: the first check avoids the lock on the common path,
                    // the second stops two threads from both rebuilding.
                    lock (calendarLock)
                    {
                        if (!ValidCalendarManager())
                        {
                            try
                            {
                                // Must be set before GetCalendars runs, because that call may
                                // raise CalendarResultCompleted and the handler would otherwise
                                // replace the manager being built.
                                this.initializingCalendarManager = true;
                                // The tuple is assigned only after the calendars are registered, so
                                // another thread that skips the lock never sees a manager with no
                                // calendars yet.
                                (DataInstance Instance, CalendarManager Manager) newCalendarManager = (this.CurrentInstance, new CalendarManager());
                                newCalendarManager.Manager.RegisterCalendars(this.adapterManager!.Value.GetCalendars(this.dataInstance!));
                                this.calendarManager = newCalendarManager;
                            }
                            finally
                            {
                                this.initializingCalendarManager = false;
                            }
                        }
                    }
                }

                return this.calendarManager.Manager;
            }
        }

        /// <summary>
        /// Gets the current user name for the session.
        /// </summary>
        public string? UserName { get; private set; }

        /// <summary>
        /// Gets the value indicating whether this session has been initialized with the <see cref="Initialize" /> function.
        /// </summary>
        public bool IsInitialized => this.adapterManager != null;

        /// <summary>
        /// Gets the value indicating whether this session has a valid login state.
        /// </summary>
        public bool IsLoggedIn { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the session is currently retrieving elements from the server.
        /// </summary>
        public bool IsRetrievingElements => this.getElementsTaskCompletionSource?.Task.IsCompleted == false;

        /// <summary>
        /// Handles a complete result to a request for elements in the form of an event object <paramref name="e"/>.
        /// </summary>
        public event EventHandler<ElementResultCompletedEventArgs>? ElementResultCompleted;

        /// <summary>
        /// Handles an event when a new real-time refresh has started, in the form of an event object <paramref name="e"/>.
        /// </summary>
        public event EventHandler? GetElementsStarted;

        /// <summary>
        /// Handles a data instance change in the form of an event object <paramref name="e"/>.
        /// </summary>    
        public event EventHandler<DataInstanceChangingEventArgs>? DataInstanceChanging;

        /// <summary>
        /// Initializes the session.
        /// </summary>
        /// <param name="client">The client to use for accessing data adapter servics.</param>
        /// <param name="dataAdapterSettingsProviderFactory">The data adapter settings provider factory to use to retrieve settings for data adapter operations. Must not be null.</param>
        /// <param name="sharedSessionService">A session service used to share state between different Office host/documents.</param>
        public void Initialize(IDataAdapterClient client, IDataAdapterSettingsProviderFactory dataAdapterSettingsProviderFactory, ISharedSessionService sharedSessionService)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }
            if (dataAdapterSettingsProviderFactory == null)
            {
                throw new ArgumentNullException(nameof(dataAdapterSettingsProviderFactory));
            }
            if (sharedSessionService == null)
            {
                throw new ArgumentNullException(nameof(sharedSessionService));
            }

            // The manager and its event subscriptions are created on first use, not here, so
            // calling Initialize again before first use replaces the factory without creating a
            // manager.
            this.adapterManager = new Lazy<DataAdapterManager>(
                () =>
                {
                    var dataAdapterManager = new DataAdapterManager(client, dataAdapterSettingsProviderFactory, sharedSessionService);
                    // Handlers are attached once inside the factory, so each manager instance
                    // subscribes this session exactly once.
                    dataAdapterManager.ElementResultCompleted += this.OnElementResultCompleted;
                    dataAdapterManager.GetElementsStarted += this.OnGetElementsStarted;
                    dataAdapterManager.CalendarResultCompleted += this.OnCalendarResultCompleted;
                    dataAdapterManager.CredentialsUpdated += this.ManagerCredentialsUpdated;
                    return dataAdapterManager;
                });
        }

        /// <summary>
        /// Method for processing credential updates.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void ManagerCredentialsUpdated(object sender, CredentialUpdatedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // IsLoggedIn is updated before the event is raised so that handlers reading it see the
            // new state.
            this.IsLoggedIn = e.IsValid;

            this.AuthenticationStatusChanged?.Invoke(this, new AuthenticationStatusChangedEventArgs(e.IsValid));
        }

        /// <summary>
        /// Resets the wait handle.
        /// </summary>
        private void OnGetElementsStarted(object? sender, EventArgs e)
        {
            // A fresh completion source is created for every request, so waiters that arrive after
            // this point wait for this request's result rather than an earlier one.
            this.GetNewTaskCompletionSource();
            this.GetElementsStarted?.Invoke(sender, e);
        }

        /// <summary>
        /// Completes the pending element request on a definitive result and forwards the event.
        /// </summary>
        private void OnElementResultCompleted(object? sender, ElementResultCompletedEventArgs e)
        {
            // Only a definitive result completes the pending wait; interim results are still
            // forwarded to listeners.
            if (e.IsDefinitiveResult)
            {
                this.SetTaskCompletionSourceResult(e.Result);
            }

            this.ElementResultCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// Replaces the calendar manager when calendars for the current data instance arrive.
        /// </summary>
        private void OnCalendarResultCompleted(object? sender, CalendarResultCompletedEventArgs e)
        {
            // Ignores results raised while the CalendarManager getter is building the manager
            // itself, which would otherwise cause a redundant rebuild.
            if (this.initializingCalendarManager)
            {
                return;
            }

            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Results for any instance other than the current one are dropped, so a late response
            // for a previous instance cannot replace the active calendar.
            if (!e.Instance.Equals(this.CurrentInstance))
            {
                return;
            }

            if (e.CalendarResult == null)
            {
                throw new InvalidOperationException("The calendar result cannot be null.");
            }

            lock (this.calendarLock)
            {
                // Assignment and registration happen under the same lock as the getter, so no
                // rebuild in the getter can interleave with this one; the tuple is assigned only
                // after the calendars are registered, so a getter that skips the lock never sees
                // a manager with no calendars yet.
                (DataInstance Instance, CalendarManager Manager) newCalendarManager = (e.Instance, new CalendarManager());
                newCalendarManager.Manager.RegisterCalendars(e.CalendarResult);
                this.calendarManager = newCalendarManager;
            }
        }

        /// <summary>
        /// Sets the TaskCompletionSource result on a non-UI thread.
        /// </summary>
        private void SetTaskCompletionSourceResult(ReportElementResult result)
        {
            // Completion runs off the calling thread so that awaiting continuations do not run
            // inline on the event-raising thread, which is often the UI thread.
            // The source is taken now, so a request started before the task runs keeps its own
            // source and is not completed with this result.
            var taskCompletionSource = this.getElementsTaskCompletionSource;
            Task.Run(() =>
            {
                lock (this.taskCompletionSourceLock)
                {
                    // An already completed or cancelled source is left alone.
                    if (taskCompletionSource?.Task.IsCompleted == false)
                    {
                        taskCompletionSource!.TrySetResult(result);
                    }
                }
            });
        }

        /// <summary>
        /// Updates the task completion source with a new instance.
        /// </summary>
        private void GetNewTaskCompletionSource()
        {
            lock (this.taskCompletionSourceLock)
            {
                this.getElementsTaskCompletionSource = new TaskCompletionSource<ReportElementResult>();
            }
        }

        /// <summary>
        /// Retrieves elements for the current data instance.
        /// </summary>
        /// <returns>The <see cref="ReportElementResult"/> containing the most
        /// recent element result.</returns>
        public ReportElementResult GetElements()
        {
            return this.GetElements(this.dataInstance!);
        }

        /// <summary>
        /// Retrieves elements for the specified data instance.
        /// </summary>
        /// <param name="dataInstance">The <see cref="DataInstance"/> to use for the request.</param>
        /// <returns>The <see cref="ReportElementResult"/> containing the most
        /// recent element result.</returns>
        public ReportElementResult GetElements(DataInstance dataInstance)
        {
            return this.GetElements(dataInstance, GetElementsOption.LastRetrieved, waitForFinalResult: false);
        }

        /// <summary>
        /// Retrieves elements for the specified data instance.
        /// </summary>
        /// <param name="dataInstance">The <see cref="DataInstance"/> to use for the request.</param>
        /// <param name="getElementsOption">Specifies the options for retrieving elements, such as an up-to-date server request or the most recently retrieved results.</param>
        /// <param name="waitForFinalResult">Indicates whether to wait for a final result if a request is in progress.</param>
        /// <returns>The <see cref="ReportElementResult"/> containing the most recent element result.</returns>
        public ReportElementResult GetElements(DataInstance dataInstance, GetElementsOption getElementsOption, bool waitForFinalResult)
        {
            // Blocks the caller until the async call finishes; ConfigureAwait(false) keeps
            // continuations off the captured context to lower the risk of a deadlock on the UI
            // thread.
            return this.GetElementsAsync(dataInstance, getElementsOption, waitForFinalResult, CancellationToken.None).ConfigureAwait(false).GetAwaiter().GetResult()!;
        }

        /// <summary>
        /// Retrieves elements for the specified data instance.
        /// </summary>
        /// <param name="dataInstance">The <see cref="DataInstance"/> to use for the request.</param>
        /// <param name="getElementsOption">Specifies the options for retrieving elements, such as an up-to-date server request or the most recently retrieved results.</param>
        /// <param name="waitForFinalResult">Indicates whether to wait for a final result if a request is in progress.</param>
        /// <param name="cancellationToken">A cancellation token for the async operation.</param>
        /// <returns>The <see cref="ReportElementResult"/> containing the most recent element result.</returns>
        public async Task<ReportElementResult?> GetElementsAsync(DataInstance dataInstance, GetElementsOption getElementsOption, bool waitForFinalResult, CancellationToken cancellationToken)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            this.CheckInitializationState();

            // Joins the request already running instead of starting another; the awaited result is
            // whatever that request completes with, or a cancellation.
            if (waitForFinalResult && this.IsRetrievingElements)
            {
                // The joined request's source is taken once, so a later cancellation cannot reach a
                // newer request that has replaced it.
                var taskCompletionSource = this.getElementsTaskCompletionSource!;

                // Allow the task to be cancelled along with the rest of our async/ribbon functions.
                cancellationToken.Register(() =>
                {
                    // A cancellation cancels the shared source, so it also ends the wait for every
                    // other caller waiting on the same request.
                    taskCompletionSource.TrySetCanceled();
                });

                return await taskCompletionSource.Task.ConfigureAwait(false);
            }

            // Checked only on this path; a caller that joins a running request is cancelled
            // through the registration above instead.
            cancellationToken.ThrowIfCancellationRequested();

            switch (getElementsOption)
            {
                case GetElementsOption.None:
                case GetElementsOption.MostCurrent:
                    {
                        // Always goes to the server and replaces the cached result, even when it
                        // comes back null.
                        var result = await this.adapterManager!.Value.GetElementsAsync(dataInstance, getElementsOption, cancellationToken)
                            .ConfigureAwait(false);

                        this.reportElementResult = result;
                        return result;
                    }
                case GetElementsOption.CachedOnly:
                case GetElementsOption.LastRetrieved:
                default:
                    // If no get elements operation has been performed in this session, we need to make one to populate
                    // the element list.
                    if (this.reportElementResult == null)
                    {
                        var result = await this.adapterManager!.Value.GetElementsAsync(dataInstance, getElementsOption, cancellationToken)
                            .ConfigureAwait(false);

                        this.reportElementResult = result;
                    }
                    return this.reportElementResult;
            }
        }

        /// <summary>
        /// Returns the valid reportable day.  If passed a valid date it will return that date.
        /// Otherwise it will return the closest previous one.  If there's no previous one then 
        /// it returns the next future one.
        /// </summary>
        public DateTime GetValidReportDate(DateTime date)
        {
            // Before Initialize the date is returned unchanged because there is no calendar to
            // check it against.
            if (!this.IsInitialized || this.CalendarManager.IsValidDate(date))
            {
                return date;
            }

            // An invalid date on or after the earliest calendar date lies after the latest one,
            // so the latest date is the closest previous one.
            if (this.CalendarManager.EarliestCalendarDate <= date)
            {
                return this.CalendarManager.LatestCalendarDate;
            }
            else
            {
                return this.CalendarManager.EarliestCalendarDate;
            }
        }

        /// <summary>
        /// Sets the <see cref="UserName" /> used by this session.
        /// </summary>
        public void SetUserName(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(userName));
            }

            this.UserName = userName;
        }

        /// <summary>
        /// Sets the specified instance as the current data instance.
        /// </summary>
        /// <param name="instance">The instance to set as the current instance.</param>
        /// <returns>Returns whether the instance was successfully changed or not.</returns>
        public bool SetCurrentInstance(DataInstance instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            this.CheckInitializationState();

            var oldDataInstance = this.dataInstance;

            // The new instance is set before the event is raised, so handlers already see it
            // through CurrentInstance.
            this.SetDataInstance(instance);

            // No event is raised for the first instance or for an instance equal to the current
            // one, and both cases return true.
            if (oldDataInstance != null && !instance.Equals(oldDataInstance))
            {
                if (!this.OnDataInstanceChanging(oldDataInstance, instance))
                {
                    // On cancel the old instance is restored and a reverse change event is raised
                    // so that listeners can undo anything they did in response to the first one.
                    this.SetDataInstance(oldDataInstance);
                    this.OnDataInstanceChanging(instance, oldDataInstance);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the data instance.
        /// </summary>
        private void SetDataInstance(DataInstance dataInstance)
        {
            // Elements kept for another instance are not this one's.
            if (!dataInstance.Equals(this.dataInstance))
            {
                this.reportElementResult = null;
            }

            this.dataInstance = dataInstance;
        }

        /// <summary>
        /// Triggers a data instance changing notification event.
        /// </summary>
        /// <param name="oldDataInstance">The old data instance.</param>
        /// <param name="newDataInstance">The new data instance.</param>
        private bool OnDataInstanceChanging(DataInstance oldDataInstance, DataInstance newDataInstance)
        {
            var dataInstanceChangingEventArgs = new DataInstanceChangingEventArgs(oldDataInstance, newDataInstance);

            this.DataInstanceChanging?.Invoke(this, dataInstanceChangingEventArgs);

            // The change proceeds unless a handler set Cancel; with no subscribers it always
            // proceeds.
            return !dataInstanceChangingEventArgs.Cancel;
        }

        /// <summary>
        /// Checks to see if the session has been initialized.
        /// </summary>
        private void CheckInitializationState()
        {
            if (this.adapterManager == null)
            {
                throw new InvalidOperationException("The Session must be initialized before it can be used to access data.");
            }
        }
    }
}
