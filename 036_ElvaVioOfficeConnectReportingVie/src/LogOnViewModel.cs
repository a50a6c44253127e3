using System;
using System.Diagnostics;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;
using ElvaVio.OfficeConnect.Windows;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Logic related to opening and closing a session
    /// </summary>
    public class LogOnViewModel : ILogOnViewModel
    {
        private readonly bool allowLoginDuringUpdate;
        private readonly ApplicationSession applicationSession;
        private readonly IEulaCheckClient eulaCheckClient;
        private ApplicationUpdater applicationUpdater;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogOnViewModel" /> class.
        /// </summary>
        /// <param name="eulaCheckClient">The eula check client.</param>
        /// <param name="applicationSession">The application session.</param>
        /// <exception cref="System.ArgumentNullException">eulaCheckClient</exception>
        public LogOnViewModel(IEulaCheckClient eulaCheckClient, ApplicationSession applicationSession)
        {
            // Both dependencies are required, and the class uses them without further null checks.
            if (eulaCheckClient == null)
            {
                throw new ArgumentNullException("eulaCheckClient");
            }

            if (applicationSession == null)
            {
                throw new ArgumentNullException("applicationSession");
            }

            this.eulaCheckClient = eulaCheckClient;
            this.applicationSession = applicationSession;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogOnViewModel" /> class.
        /// </summary>
        /// <param name="eulaCheckClient">The eula check client.</param>
        /// <param name="applicationSession">The application session.</param>
        /// <exception cref="System.ArgumentNullException">eulaCheckClient</exception>
        public LogOnViewModel(
            IEulaCheckClient eulaCheckClient,
            ApplicationSession applicationSession,
            bool allowLoginDuringUpdate)
            : this(eulaCheckClient, applicationSession)
        {
            // When the two-argument constructor is used, this flag is left false, so login is
            // refused while an update is in progress.
            this.allowLoginDuringUpdate = allowLoginDuringUpdate;
        }

        /// <summary>
        /// Occurs when [log off started].
        /// </summary>
        public event EventHandler<LogOffStartedEventArgs> LogOffStarted;

        /// <summary>
        /// Gets a value indicating whether this instance is logged in.
        /// </summary>
        /// <value><c>true</c> if this instance is logged in; otherwise, <c>false</c>.</value>
        public bool IsLoggedIn
        {
            get { return applicationSession.IsLoggedIn; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled { get; private set; } = true;

        /// <summary>
        /// Sets the application updater.
        /// </summary>
        /// <param name="applicationUpdater">The updater.</param>
        public void SetApplicationUpdater(ApplicationUpdater applicationUpdater)
        {
            this.applicationUpdater = applicationUpdater;
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public void Execute()
        {
            // Execute toggles the state: it signs out when a session is already open and signs in
            // otherwise.
            if (IsLoggedIn)
            {
                // If we are already logged in, the user is attempting to logout.
                this.LogOut();
            }
            else
            {
                // Otherwise, the user is attempting to log in.
                this.LogIn();
            }
        }

        public void CloseSession(bool clearSharedCredentials)
        {
            applicationSession.Close(clearSharedCredentials);
        }

        /// <summary>
        /// Initiate the login application session.
        /// </summary>
        public void LogIn()
        {
            // IsEulaAccepted is read once, before any login work starts. applicationUpdater must
            // already have been set through SetApplicationUpdater, because it is dereferenced
            // here.
            this.PerformLoginAction(() =>
                {
                    // Note that there could be a race condition where we might be checking this right after the license server 
                    // has just issued the first log in request.  But for now we will keep it simple.
                    if (this.eulaCheckClient.IsEulaAccepted)
                    {
                        // The expiry check runs before Update, so an expired version is blocked
                        // without trying an update. When the EULA is not accepted, nothing in this
                        // block runs and no message is shown.
                        if (this.applicationUpdater.IsVersionExpired())
                        {
                            this.applicationUpdater.DisplayMessage(Resources.ReleaseExpiredMessage);
                            ElvaVio.Common.Logger.WriteVerbose("User blocked from expired product version {0}.", GeneralUtility.GetApplicationVersion(false));

                            return;
                        }

                        var updateResult = this.applicationUpdater.Update(false);
                        // Login stops when the update is mandatory but was skipped, or when it hit
                        // a critical error. An update still in progress stops it too, unless
                        // allowLoginDuringUpdate was passed as true to the constructor.
                        if ((updateResult == UpdateResult.IsUpdating && !this.allowLoginDuringUpdate) || updateResult == UpdateResult.SkippedMandatoryInstall || updateResult == UpdateResult.IsCriticalError)
                        {
                            return;
                        }

                        TimingEventSource.Log.EventStarted(EventType.LoginProgress, string.Empty);

                        // Log in the user
                        if (!this.applicationSession.Initialize())
                        {
                            // The user has canceled the operation or the credentials were not valid.
                            ElvaVio.Common.Logger.WriteVerbose("User credentials not valid.");
                        }
                        else
                        {
                            // Telemetry is sent only after a successful Initialize, because it
                            // reads CurrentInstance.Id from the session.
                            this.TrackEnvironmentTelemetry();

                            // We've successfully signed in - show the applications.
                            SharedSessionData.Instance.ActiveTaskPane = TaskPaneType.Apps;
                        }

                        // This completes the timing event whether or not Initialize succeeded, so
                        // every EventStarted above is paired with an EventCompleted.
                        TimingEventSource.Log.EventCompleted(EventType.LoginProgress, string.Empty);
                    }
                });
        }

        private void TrackEnvironmentTelemetry()
        {
            var info = new ElvaVio.Common.Windows.WindowsOSInfo();
            var fileVersionInfo = Process.GetCurrentProcess().MainModule.FileVersionInfo;
            string hostApplication = null;
            string productVersion = null;
            if (fileVersionInfo != null)
            {
                productVersion = fileVersionInfo.ProductVersion;
                hostApplication = fileVersionInfo.InternalName;
                // The host name defaults to InternalName. For Excel, PowerPoint and Word it is
                // replaced by the Office identifier, and the match ignores case.
                if (fileVersionInfo.InternalName.Contains("EXCEL", StringComparison.OrdinalIgnoreCase))
                {
                    hostApplication = ElvaVio.Common.Office.OfficeHelper.GetApplicationInfo(ElvaVio.Common.Office.OfficeAppType.Excel).Identifier;
                }
                else if (fileVersionInfo.InternalName.Contains("POWERPNT", StringComparison.OrdinalIgnoreCase))
                {
                    hostApplication = ElvaVio.Common.Office.OfficeHelper.GetApplicationInfo(ElvaVio.Common.Office.OfficeAppType.PowerPoint).Identifier;
                }
                else if (fileVersionInfo.InternalName.Contains("WINWORD", StringComparison.OrdinalIgnoreCase))
                {
                    hostApplication = ElvaVio.Common.Office.OfficeHelper.GetApplicationInfo(ElvaVio.Common.Office.OfficeAppType.Word).Identifier;
                }
            }

            var appVersion = GeneralUtility.GetApplicationVersion(false);
            // When no Office channel is found, "None" is reported instead of null.
            var channel = ElvaVio.Common.Office.OfficeHelper.FindChannel() ?? "None";
            // Bitness is always taken from the Excel application info, even when the host is
            // PowerPoint or Word.
            var officeBitness = ElvaVio.Common.Office.OfficeHelper.GetApplicationInfo(ElvaVio.Common.Office.OfficeAppType.Excel).Is64Bit ? "64" : "32";
            var deploymentType = ConfigurationInfo.Instance.IsMachineInstallation ? "per-machine" : "per-user";

            var data = new ElvaVio.Reporting.DataAdapter.TelemetryEnvironmentData(
                DateTime.UtcNow,
                this.applicationSession.CurrentInstance.Id.ToString(),
                CommonStrings.ProductName,
                appVersion,
                string.Format("{0} {1} {2}-bit [{3}]", info.Name, info.Edition, ElvaVio.Common.Windows.WindowsOSInfo.Bits, ElvaVio.Common.Windows.WindowsOSInfo.VersionString),
                hostApplication ?? string.Empty,
                productVersion ?? string.Empty,
                officeBitness,
                channel,
                deploymentType);

            this.applicationSession.TrackEnvironmentTelemetry(data);
        }

        private void LogOut()
        {
            // Sign-out goes through PerformLoginAction, so IsEnabled stays false while the
            // LogOffStarted handlers run.
            this.PerformLoginAction(() =>
            {
                var args = new LogOffStartedEventArgs();
                LogOffStarted?.Invoke(this, args);

                // Any handler can set Cancel to keep the session open. When that happens, neither
                // InvalidateSession nor Close is called.
                if (args.Cancel)
                {
                    return;
                }

                // The session is invalidated before it is closed. Shared credentials are cleared
                // on every user-initiated sign-out.
                applicationSession.InvalidateSession();
                CloseSession(true);
            });
        }

        private void PerformLoginAction(Action action)
        {
            // IsEnabled is false for the whole action. The finally block sets it back to true even
            // if the action throws or returns early.
            this.IsEnabled = false;
            try
            {
                action();
            }
            finally
            {
                this.IsEnabled = true;
            }
        }
    }
}
