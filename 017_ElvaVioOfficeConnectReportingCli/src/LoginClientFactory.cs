using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Factory for building instances of <see cref="ILoginClient"/>.
    /// </summary>
    public class LoginClientFactory : ILoginClientFactory
    {
        #region Fields

        /// <summary>
        /// Only the definition provider is held here; each call asks it for the login providers of
        /// the requested adapter.
        /// </summary>
        private readonly IDataAdapterDefinitionProvider dataAdapterDefinitionProvider;

        /// <summary>
        /// A new settings provider is built for every adapter on each call, so settings are never
        /// cached by this factory.
        /// </summary>
        private readonly IDataAdapterSettingsProviderFactory adapterSettingsProviderFactory;
        /// <summary>
        /// One login view client is shared by every login client this factory creates.
        /// </summary>
        private readonly ILoginViewClient loginViewClient;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginClientFactory"/> class.
        /// </summary>
        /// <param name="dataAdapterDefinitionProvider">Instance of <see cref="IDataAdapterDefinitionProvider"/>.</param>
        /// <param name="adapterSettingsProviderFactory">The adapter settings provider factory.</param>
        /// <param name="loginViewClient">The login view client.</param>
        public LoginClientFactory(IDataAdapterDefinitionProvider dataAdapterDefinitionProvider, IDataAdapterSettingsProviderFactory adapterSettingsProviderFactory, ILoginViewClient loginViewClient)
        {
            // All three dependencies are checked once here, so CreateLoginClient never has to test
            // them for null.
            this.dataAdapterDefinitionProvider = Throw.IfNull(dataAdapterDefinitionProvider, nameof(dataAdapterDefinitionProvider));
            this.adapterSettingsProviderFactory = Throw.IfNull(adapterSettingsProviderFactory, nameof(adapterSettingsProviderFactory));
            this.loginViewClient = Throw.IfNull(loginViewClient, nameof(loginViewClient));
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Creates the login client for the data adapter.
        /// </summary>
        /// <param name="adapterId">Id of the adapter.</param>
        /// <param name="connectionInfoClient">The connection information client.</param>
        /// <param name="allowConnectionSelection">If set to <c>true</c> allow connection selection.</param>
        /// <returns>Instance of <see cref="ILoginClient"/>.</returns>
        public ILoginClient CreateLoginClient(int adapterId, IConnectionInfoClient connectionInfoClient, bool allowConnectionSelection)
        {
            // Retrieve the login provider definitions for this adapter.
            IEnumerable<Connection.LoginProvider> loginProvidersDataDefinition = dataAdapterDefinitionProvider.GetLoginProviders(adapterId,
                adapterSettingsProviderFactory.CreateSettingsProvider(adapterId));

            // The last argument is always true for clients built here, and connectionInfoClient is
            // passed on without a null check.
            return new LoginClient(connectionInfoClient, loginViewClient, loginProvidersDataDefinition, allowConnectionSelection, true);
        }

        #endregion Methods
    }
}
