/*
 * Builds, once per test run and on first use, the service provider that the view-model tests
 * resolve from. It registers the add-in's shared, document, controller, reporting and Windows
 * services, plus data-access factories wired by hand. Before building, it redirects user settings,
 * sets the working folder, installs the document definition loader and initializes configuration.
 * Login is the log-in form the container returns for ILoginViewClient, so tests can count how many
 * log-ins were prompted. Session reads the ApplicationSession from that same provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Bridge;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

// The tests share the add-in's one general container, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElvaVio.OfficeConnect.Reporting.ViewModels.Tests
{
    /// <summary>
    /// The Reporting add-in's general container (as its ConfigureGeneralServices registers it) on
    /// the mock adapter, with a log-in form that answers with a user name and password.
    /// </summary>
    internal static class AddInServices
    {
        /// <summary>
        /// Lazy defers the environment changes and the container build until a test first reads
        /// Provider. With its default thread-safety mode, Create runs only once.
        /// </summary>
        private static readonly Lazy<IServiceProvider> LazyProvider = new Lazy<IServiceProvider>(Create);

        /// <summary>
        /// A single static instance handed to the container, so its Prompts count accumulates
        /// across every test that uses this provider.
        /// </summary>
        public static AnsweringLoginView Login { get; } = new AnsweringLoginView();

        public static IServiceProvider Provider => LazyProvider.Value;

        /// <summary>
        /// Resolved again on each read; the generic GetService returns null if no registration
        /// supplies ApplicationSession.
        /// </summary>
        public static ApplicationSession Session => Provider.GetService<ApplicationSession>();

        private static IServiceProvider Create()
        {
            // The user's settings files go to a folder of the tests' own (XDG_CONFIG_HOME under Mono);
            // the adapters are found in the DataAdapters folder of the working folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "viewmodels-tests-" + Guid.NewGuid().ToString("N")));
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Static setup done outside the container, before any registration, so services built
            // later find the loader already installed.
            DocumentDefinitionAccessor.SetLoader(new DocumentDefinitionProvider());
            var settingsProvider = new ConfigurationManagerSettingsProvider();
            // The same settings provider instance is initialized here and then registered below,
            // so services in the container see the configuration initialized for this test
            // assembly.
            ClientInitialization.InitializeConfiguration(settingsProvider, "ElvaVio.OfficeConnect.Reporting.ViewModels.Tests", 1);

            var services = new ServiceCollection();
            services.AddSingleton(settingsProvider);
            services.AddSharedClients();
            services.AddDocumentManagers();
            services.AddControllers();
            services.AddReportingClientServices();
            services.RegisterCommonServices();
            services.AddWindowsClients();
            services.AddSingleton<AuthenticationStatusProvider>();
            // IAuthenticationStatusProvider resolves to the same singleton as the concrete type,
            // so both share one state.
            services.AddSingleton<IAuthenticationStatusProvider>(p => p.GetService<AuthenticationStatusProvider>());
            // Registering an existing instance makes the container hand out Login itself, which
            // keeps Prompts visible to the tests.
            services.AddSingleton<ILoginViewClient>(Login);
            // These lambdas take every dependency from the container. Each singleton is built on
            // first resolve and then reused.
            services.AddSingleton<IDataAccessProviderFactory>(p => new DataAccessProviderFactory(p.GetService<ICredentialProvider>(), p.GetService<IDataAdapterSettingsProviderFactory>(), p.GetService<IDataAdapterActionExecuter>(), p.GetService<IDataAdapterAccessor>(), p.GetService<IDataAccessCache>()));
            services.AddSingleton<IDataInstanceClient>(p => new CurrentDataInstanceClient(p.GetService<ICurrentInstanceProvider>()));
            services.AddSingleton<IDataAccessClient>(p => new DataAccessClient(p.GetService<IDataAccessProviderFactory>(), p.GetService<IDataInstanceClient>(), p.GetService<IGetConnectionInfoClient>()));
            services.AddSingleton(p => new ReportRefreshClientFactory(p.GetService<IDataAccessClient>(), p.GetService<ICredentialProvider>(), p.GetService<IGetConnectionInfoClient>(), p.GetService<IDataAdapterAccessor>(), p.GetService<IDataAdapterActionExecuter>(), p.GetService<IDocumentManager>()));
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// Plays the user at the log-in form: enters a user name and password.
        /// </summary>
        internal sealed class AnsweringLoginView : ILoginViewClient
        {
            public int Prompts { get; private set; }

            /// <summary>
            /// Counts the prompt and returns the same user name and password credential, whatever
            /// provider is passed.
            /// </summary>
            public LoginResult GetCredential(UserLoginProvider provider, bool preventLoginChange)
            {
                this.Prompts++;
                return new LoginResult(new UserCredential("mock.user", "secret"));
            }

            /// <summary>
            /// The web log-in path throws, so a test that reaches it fails with this reason.
            /// </summary>
            public LoginResult GetCredential(WebLoginProvider provider, IEnumerable<LoginProvider> loginProviders, IEnumerable<ConnectionInfo> connections, bool preventLoginChange, bool showTenantSelection) =>
                throw new NotSupportedException("The mock adapter logs in with a user name and password.");

            public ConnectionInfo ManageConnections(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient) =>
                throw new NotSupportedException();
        }
    }
}
