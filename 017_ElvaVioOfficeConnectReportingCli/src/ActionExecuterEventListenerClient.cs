/*
 * Keeps an authentication status provider's login state in step with credential updates from a
 * data adapter action executer, and logs a login metric when a valid credential switches the state
 * to logged in. RegisterEvents subscribes the handler and UnregisterEventHandlers removes it, so
 * the two should be paired, since each RegisterEvents call adds another subscription.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using static ElvaVio.Common.Throw;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// An event listener client that listens to events of IDataAdapterActionExecuter.
    /// </summary>
    public class ActionExecuterEventListenerClient
    {
        public ActionExecuterEventListenerClient(AuthenticationStatusProvider authenticationStatusProvider, IDataAdapterActionExecuter actionExecuter)
        {
            this.authenticationStatusProvider = IfNull(authenticationStatusProvider, nameof(authenticationStatusProvider));
            this.actionExecuter = IfNull(actionExecuter, nameof(actionExecuter));
        }

        public void RegisterEvents()
        {
            actionExecuter.CredentialsUpdated += DataAdapterActionExecuter_CredentialsUpdated;
        }

        public void UnregisterEventHandlers()
        {
            actionExecuter.CredentialsUpdated -= DataAdapterActionExecuter_CredentialsUpdated;
        }

        private void DataAdapterActionExecuter_CredentialsUpdated(object sender, CredentialUpdatedEventArgs e)
        {
            // The handler acts only when validity differs from the current state, so repeated
            // updates with the same validity neither reset the state nor log duplicate login
            // metrics.
            if (e.IsValid != authenticationStatusProvider.IsLoggedIn)
            {
                authenticationStatusProvider.SetLoginState(e.IsValid);

                // Only a switch to valid is logged; a switch to invalid updates the state without
                // a metric.
                if (e.IsValid)
                {
                    MetricsLogger.Log(new MetricData { MetricType = "authentication", ActionType = "Login" });
                }
            }
        }

        private readonly AuthenticationStatusProvider authenticationStatusProvider;
        private readonly IDataAdapterActionExecuter actionExecuter;
    }
}
