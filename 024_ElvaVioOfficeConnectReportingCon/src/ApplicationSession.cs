using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Application Session manager for controlling activities.
    /// </summary>
    public class ApplicationSession : IClientInstanceDataAccessProvider, ICurrentInstanceProvider
    {
        /// <summary>
        /// The authentication status changed event.
        /// </summary>
        public event EventHandler<AuthenticationStatusChangedEventArgs> AuthenticationStatusChanged = delegate { };

        /// <summary>
        /// The get elements started event.
        /// </summary>
        public event EventHandler<DataInstanceEventArgs> GetElementsStarted = delegate { };

        /// <summary>
        /// The element result completed event.
        /// </summary>
        public event EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted = delegate { };

        /// <summary>
        /// The instance data service.
        /// </summary>
        private readonly IInstanceDataService instanceDataService;

        /// <summary>
        /// The authentication status provider.
        /// </summary>
        private readonly AuthenticationStatusProvider authenticationStatusProvider;

        /// <summary>
        /// The suppress authentication.
        /// </summary>
        private readonly Suppression suppressAuthentication = new Suppression();

        /// <summary>
        /// The cleanup suppression.
        /// </summary>
        private readonly Suppression cleanupSuppression = new Suppression();

        /// <summary>
        /// Data sessions by identity.
        /// </summary>
        private readonly Dictionary<Identity, DataSession> dataSessions = new Dictionary<Identity, DataSession>();

        /// <summary>
        /// The current active instance session.
        /// </summary>
        /// <remarks>Exists due to potential ActiveInstance changes in multi-bank instances.</remarks>
        private DataSession activeInstanceSession;

        /// <summary>
        /// Cached default instance.
        /// </summary>
        private Lazy<DataInstance> defaultInstance;

        /// <summary>
        /// Flag indicating that event handlers have been set.
        /// </summary>
        private bool eventHandlersAdded;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationSession"/> class.
        /// </summary>
        /// <param name="instanceDataService">The instance data service.</param>
        public ApplicationSession(IInstanceDataService instanceDataService)
            : this(instanceDataService, new DocumentManager(), new AuthenticationStatusProvider())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationSession"/> class.
        /// </summary>
        /// <param name="instanceDataService">The instance data service.</param>
        /// <param name="authenticationStatusProvider">The authentication status provider.</param>
        public ApplicationSession(IInstanceDataService instanceDataService, AuthenticationStatusProvider authenticationStatusProvider)
            : this(instanceDataService, new DocumentManager(), authenticationStatusProvider)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationSession"/> class.
        /// </summary>
        /// <param name="instanceDataService">The instance data service.</param>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="authenticationStatusProvider">The authentication status provider.</param>
        public ApplicationSession(IInstanceDataService instanceDataService, DocumentManager documentManager, AuthenticationStatusProvider authenticationStatusProvider)
        {
            this.DocumentManager = Throw.IfNull(documentManager, nameof(documentManager));
            this.instanceDataService = Throw.IfNull(instanceDataService, nameof(instanceDataService));
            this.authenticationStatusProvider = Throw.IfNull(authenticationStatusProvider, nameof(authenticationStatusProvider));
        }

        /// <summary>
        /// Gets the document manager.
        /// </summary>
        public virtual DocumentManager DocumentManager { get; }

        /// <summary>
        /// Gets the current instance.
        /// </summary>
        public DataInstance CurrentInstance => this.activeInstanceSession?.IsValid == true ? this.activeInstanceSession.DataInstance : this.defaultInstance?.Value;

        /// <summary>
        /// Gets a value indicating whether the user is logged in.
        /// </summary>
        public bool IsLoggedIn
        {
            get { return this.authenticationStatusProvider.IsLoggedIn; }
        }

        /// <summary>
        /// Initializes the application session.
        /// </summary>
        /// <returns>The result of the initialization.</returns>
        public bool Initialize()
        {
            // Credential events raised while instances are fetched are ignored, so they cannot
            // trigger a Close or a second login-state change in the middle of initialization.
            this.suppressAuthentication.Suppress();
            try
            {
                this.AddEventHandlers();

                var succeeded = false;
                try
                {
                    var instanceResult = this.instanceDataService.GetInstances();
                    // Success needs at least one instance; a null or empty result leaves the user
                    // logged out and returns false.
                    if (instanceResult != null && !instanceResult.DataInstances.IsNullOrEmpty())
                    {
                        // The default instance is resolved from this result only on first access
                        // of CurrentInstance.
                        this.defaultInstance = new Lazy<DataInstance>(() => instanceResult.GetDefaultInstance());
                        this.authenticationStatusProvider.SetLoginState(true);

                        succeeded = true;
                    }

                    return succeeded;
                }
                finally
                {
                    // On failure the handlers are detached so a later login can attach them again
                    // through the eventHandlersAdded guard.
                    if (!succeeded)
                    {
                        // this will add the handler back in when the user logins
                        this.RemoveEventHandlers();
                    }
                }
            }
            finally
            {
                this.suppressAuthentication.Resume();
            }
        }

        /// <summary>
        /// Closes the application data as a result of the user logging out.
        /// </summary>
        public void Close(bool clearSharedCredentials)
        {
            this.CleanupApplicationData(true, clearSharedCredentials);
        }

        /// <summary>
        /// Closes the application data.
        /// </summary>
        public void Close()
        {
            this.CleanupApplicationData(true);
        }

        /// <summary>
        /// Gets the data access.
        /// </summary>
        /// <param name="identity">The document identity.</param>
        /// <returns>
        /// The data access.
        /// </returns>
        public virtual DataSession GetDataSession(Identity identity)
        {
            return this.GetDataSession(identity, this.CurrentInstance);
        }

        /// <summary>
        /// Closes the data session.
        /// </summary>
        /// <param name="identity">The identity.</param>
        public void CloseDataSession(Identity identity)
        {
            DataSession dataSession;
            // A missing identity is not an error; instance data is still trimmed below.
            if (this.dataSessions.TryGetValue(identity, out dataSession))
            {
                // The session is removed before cleanup so CleanUpInstanceData no longer counts
                // its instance as valid.
                this.dataSessions.Remove(identity);
                dataSession.CleanUp();
                dataSession.Close();
            }

            this.CleanUpInstanceData();
        }

        /// <summary>
        /// Sets the active instance session.
        /// </summary>
        public void SetActiveDataSession(DataSession dataSession)
        {
            this.activeInstanceSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
        }

        /// <summary>
        /// Gets the instances.
        /// </summary>
        /// <returns>Result container with instances.</returns>
        public DataInstanceResult GetInstances()
        {
            return this.instanceDataService.GetInstances();
        }

        /// <summary>
        /// Gets the instance provider.
        /// </summary>
        /// <returns>The instance provider.</returns>
        public IGetInstancesProvider GetInstancesProvider()
        {
            return this.instanceDataService;
        }

        /// <summary>
        /// Marks the specified data sessions as valid.
        /// </summary>
        /// <param name="validDataSessionIdentities">The valid data session identities.</param>
        public void RetainValidDataSessions(IEnumerable<Identity> validDataSessionIdentities)
        {
            if (validDataSessionIdentities == null)
            {
                throw new ArgumentNullException(nameof(validDataSessionIdentities));
            }

            var validIds = new HashSet<Identity>(validDataSessionIdentities);

            // The keys are copied with ToList because removing from the dictionary during
            // enumeration would throw. Removed sessions are dropped without CleanUp or Close.
            foreach (var id in this.dataSessions.Where(s => !validIds.Contains(s.Key)).Select(p => p.Key).ToList())
            {
                this.dataSessions.Remove(id);
            }

            this.CleanUpInstanceData();
        }

        /// <summary>
        /// Determines whether the specified identity is getting elements.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns>
        ///   <c>true</c> if the specified identity is getting elements; otherwise, <c>false</c>.
        /// </returns>
        public bool IsGettingElements(Identity identity)
        {
            // GetDataSession creates a session as a side effect when one is missing and an
            // instance is available; null only when no instance exists.
            return this.GetDataSession(identity)?.IsGettingElements == true;
        }

        /// <summary>
        /// Tracks the environment telemetry.
        /// </summary>
        /// <param name="telemetryEnvironmentData">The telemetry environment data.</param>
        public void TrackEnvironmentTelemetry(TelemetryEnvironmentData telemetryEnvironmentData)
        {
            if (this.instanceDataService == null)
            {
                return;
            }

            this.instanceDataService.TrackTelemetry(telemetryEnvironmentData);
        }

        /// <summary>
        /// Tracks the feature telemetry.
        /// </summary>
        /// <param name="actionOrigin">The action origin.</param>
        /// <param name="featureUsed">The feature used.</param>
        public virtual void TrackFeatureTelemetry(UserActionOrigin actionOrigin, FeatureUse featureUsed)
        {
            // Actions started from macros are never tracked.
            if (actionOrigin == UserActionOrigin.Macro) // Don't log info for actions that come from macros
            {
                return;
            }

            // This throws a NullReferenceException when CurrentInstance is null, for example after
            // sign-out.
            var telemetryFeatureData = new TelemetryFeatureData(
                DateTime.UtcNow, this.CurrentInstance.Id.ToString(), CommonStrings.ProductName, actionOrigin.GetDescription(), featureUsed.GetDescription());
            this.instanceDataService.TrackTelemetry(telemetryFeatureData);
        }

        /// <summary>
        /// Invalidates the session. Subsequent calls cause the log-in click to be shown.
        /// Used during tear down of workbooks.
        /// </summary>
        public void InvalidateSession()
        {
            this.instanceDataService.InvalidateCredential();
        }

        /// <summary>
        /// Gets the client instance data access.
        /// </summary>
        /// <param name="workbookIdentity">The workbook identity.</param>
        /// <returns>IInstanceDataAccess instance.</returns>
        public IInstanceDataAccess GetClientInstanceDataAccess(Identity workbookIdentity)
        {
            // The wrapped session may be null when no instance is available.
            return new ClientInstanceDataAccess(this.GetDataSession(workbookIdentity));
        }

        /// <summary>
        /// Gets the data instance state provider.
        /// </summary>
        /// <returns>Data instance state provider instance.</returns>
        public IDataInstanceStateProvider GetDataInstanceStateProvider()
        {
            // Returns null until SetActiveDataSession has been called and again after cleanup.
            return this.activeInstanceSession;
        }

        /// <summary>
        /// Gets the data instance state provider.
        /// </summary>
        /// <param name="workbookIdentity">The workbook identity.</param>
        /// <returns>Data instance state provider instance.</returns>
        public IDataInstanceStateProvider GetDataInstanceStateProvider(Identity workbookIdentity)
        {
            return this.GetDataSession(workbookIdentity);
        }

        /// <summary>
        /// Cleanups the instance data.
        /// </summary>
        private void CleanUpInstanceData()
        {
            // With no open sessions the current instance is kept, so its data is not discarded;
            // this may pass a null element when no instance exists.
            var validInstances = this.dataSessions.Count != 0 ? this.dataSessions.Select(p => p.Value.DataInstance) : new[] { this.CurrentInstance };
            this.instanceDataService.RetainValidInstanceData(validInstances);
        }

        /// <summary>
        /// Adds the event handlers.
        /// </summary>
        private void AddEventHandlers()
        {
            // The flag keeps handlers from being attached twice, which would raise each forwarded
            // event twice.
            if (this.eventHandlersAdded)
            {
                return;
            }

            this.instanceDataService.GetElementsStarted += this.InstanceDataServiceGetElementsStarted;
            this.instanceDataService.ElementResultCompleted += this.InstanceDataServiceElementResultCompleted;
            this.instanceDataService.CredentialsUpdated += this.InstanceDataServiceCredentialsUpdated;
            this.authenticationStatusProvider.AuthenticationStatusChanged += this.AuthenticationStatusProviderAuthenticationStatusChanged;

            this.eventHandlersAdded = true;
        }

        /// <summary>
        /// Removes the event handlers.
        /// </summary>
        private void RemoveEventHandlers()
        {
            if (!this.eventHandlersAdded)
            {
                return;
            }

            this.instanceDataService.GetElementsStarted -= this.InstanceDataServiceGetElementsStarted;
            this.instanceDataService.ElementResultCompleted -= this.InstanceDataServiceElementResultCompleted;
            this.instanceDataService.CredentialsUpdated -= this.InstanceDataServiceCredentialsUpdated;
            this.authenticationStatusProvider.AuthenticationStatusChanged -= this.AuthenticationStatusProviderAuthenticationStatusChanged;

            this.eventHandlersAdded = false;
        }

        /// <summary>
        /// Sets the authentication provider status change.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="AuthenticationStatusChangedEventArgs"/> instance containing the event data.</param>
        private void AuthenticationStatusProviderAuthenticationStatusChanged(object sender, AuthenticationStatusChangedEventArgs e)
        {
            this.AuthenticationStatusChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Handles the ElementResultCompleted event of the InstanceDataService control.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="ElementResultCompletedEventArgs" /> instance containing the event data.</param>
        private void InstanceDataServiceElementResultCompleted(object sender, ElementResultCompletedEventArgs e)
        {
            this.ElementResultCompleted(sender, e);
        }

        /// <summary>
        /// Handles the GetElementsStarted event of the InstanceDataService control.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="DataInstanceEventArgs" /> instance containing the event data.</param>
        private void InstanceDataServiceGetElementsStarted(object sender, DataInstanceEventArgs e)
        {
            this.GetElementsStarted(sender, e);
        }

        /// <summary>
        /// Gets the data access.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <param name="dataInstance">The data instance.</param>
        /// <returns>The data session.</returns>
        private DataSession GetDataSession(Identity identity, DataInstance dataInstance)
        {
            DataSession dataSession;
            // Sessions are created on demand, one per identity, bound to the instance current at
            // first request; later instance changes do not rebind an existing session.
            if (!this.dataSessions.TryGetValue(identity, out dataSession))
            {
                if (dataInstance == null)
                {
                    return null;
                }

                dataSession = new DataSession(dataInstance, this.instanceDataService);
                this.dataSessions.Add(identity, dataSession);
            }

            return dataSession;
        }

        /// <summary>
        /// Gets the default instance.
        /// </summary>
        /// <returns>Default instance or null if not logged in or no instance data.</returns>
        private DataInstance GetDefaultInstance()
        {
            var instanceResult = this.instanceDataService.GetInstances(true);
            // Passes true to GetInstances; yields null when no result is returned.
            return instanceResult?.GetDefaultInstance() ?? null;
        }

        /// <summary>
        /// Cleanups the application data.
        /// </summary>
        /// <param name="cleanupInstanceDataService">if set to <c>true</c> cleanup the instance data service.</param>
        /// <param name="clearSharedCredentials">if set to <c>true</c> also cleans up shared credentials.</param>
        private void CleanupApplicationData(bool cleanupInstanceDataService, bool clearSharedCredentials = false)
        {
            // Reentrancy guard: cleanup can cause events that lead back into Close, and such
            // nested calls return at once.
            if (this.cleanupSuppression.IsSuppressed)
            {
                return;
            }

            try
            {
                this.cleanupSuppression.Suppress(); // we don''t need to cleanup cleaning up

                foreach (var data in this.dataSessions.Values)
                {
                    // Unlike CloseDataSession, this closes each session before cleaning it up.
                    data.Close();
                    data.CleanUp();
                    this.instanceDataService.CleanUpInstance(data.DataInstance);
                }

                this.dataSessions.Clear();
                this.DocumentManager.RemoveAllDocuments();
                this.defaultInstance = null;
                this.activeInstanceSession = null;

                if (cleanupInstanceDataService)
                {
                    // Authentication is suppressed so credential events raised by CleanUp do not
                    // re-enter the handler.
                    this.suppressAuthentication.Suppress();
                    // The state is read before CleanUp so the logged-out state is set only when it
                    // was logged in, avoiding a redundant status change.
                    var wasLoggedIn = this.IsLoggedIn;
                    try
                    {
                        // defaultInstance and activeInstanceSession were already cleared above, so
                        // CurrentInstance is null here.
                        if (this.CurrentInstance != null)
                        {
                            this.instanceDataService.CleanUpInstance(this.CurrentInstance);
                        }

                        this.instanceDataService.CleanUp(clearSharedCredentials);

                        if (wasLoggedIn)
                        {
                            this.authenticationStatusProvider.SetLoginState(false);
                        }
                    }
                    finally
                    {
                        this.suppressAuthentication.Resume();
                    }
                }
            }
            finally
            {
                this.cleanupSuppression.Resume();
                // Handlers are always detached after cleanup, even after an exception; Initialize
                // attaches them again.
                this.RemoveEventHandlers();
            }
        }

        /// <summary>
        /// Handles the CredentialsUpdated event of the InstanceDataService control.
        /// </summary>
        /// <param name="sender">The object sender.</param>
        /// <param name="e">The CredentialUpdatedEventArgs instance containing the event data.</param>
        private void InstanceDataServiceCredentialsUpdated(object sender, CredentialUpdatedEventArgs e)
        {
            // Credential changes caused by this class itself during initialization or cleanup are
            // ignored.
            if (this.suppressAuthentication.IsSuppressed)
            {
                return;
            }

            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            if (e.IsValid)
            {
                // A fresh default instance is fetched lazily, on next access, with the new
                // credentials.
                this.defaultInstance = new Lazy<DataInstance>(() => this.GetDefaultInstance());
            }
            else
            {
                // Invalid credentials tear down all sessions and the instance data service,
                // without clearing shared credentials.
                this.Close(true);
            }

            // Runs after Close, so subscribers see the logged-out state only once cleanup has
            // finished.
            this.authenticationStatusProvider.SetLoginState(e.IsValid);
        }
    }
}
