using System;
using System.ComponentModel.Composition.Hosting;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Clients.Windows;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Bridge;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.Reporting.DataAdapter;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Tools;
using ExcelApplication = Microsoft.Office.Interop.Excel.Application;
using IGetElementsService = ElvaVio.OfficeConnect.Reporting.Operations.IGetElementsService;

namespace CrossfireDesigner
{
    /// <summary>
    /// The general half of the add-in's start: the configuration, the general service container
    /// that the properties read, and the application view model built from both containers.
    /// </summary>
    internal partial class AddInInitialization
    {
        /// <summary>The event log source of the add-in, the one Export Logs reads.</summary>
        private const string LogSource = EventLogConstants.SourceName;

        /// <summary>The event log category of Excel.</summary>
        private const short ExcelEventLogCategory = EventLogConstants.ExcelCategoryId;

        /// <summary>The assemblies that hold the document upgrade steps.</summary>
        private const string UpgradeAssemblies = "ElvaVio.OfficeConnect.Reporting.Upgrade.dll";

        private ApplicationClient applicationClient;
        private MessageListTaskPaneContainerClient messageListTaskPaneContainerClient;

        /// <summary>
        /// Reads the configuration and builds the general container; must run before
        /// <see cref="ConfigureExcelServices"/>'s services are first resolved.
        /// </summary>
        public void ConfigureGeneralServices(ExcelApplication application, CustomTaskPaneCollection customTaskPanes)
        {
            Throw.IfNull(application, nameof(application));
            Throw.IfNull(customTaskPanes, nameof(customTaskPanes));
            // Dispose resets the field to null, so after a Dispose this method may build the
            // container again.
            if (this.generalServiceProvider != null)
            {
                throw new InvalidOperationException("Service provider has already been initialized.");
            }

            var settingsProvider = new ConfigurationManagerSettingsProvider();
            ClientInitialization.InitializeConfiguration(settingsProvider, LogSource, ExcelEventLogCategory);
            DocumentDefinitionAccessor.SetLoader(new DocumentDefinitionProvider());

            var services = new ServiceCollection();
            // The instance created above is registered, so every resolve gets the one that was
            // initialized.
            services.AddSingleton(settingsProvider);
            services.AddSharedClients();
            services.AddDocumentManagers();
            services.AddControllers();
            services.AddReportingClientServices();
            services.RegisterCommonServices();
            services.AddWindowsClients();

            // One provider serves the session and the action executer.
            services.AddSingleton<AuthenticationStatusProvider>();
            // The interface forwards to the concrete registration. Both then share one instance,
            // where a type-to-type registration would create a second.
            services.AddSingleton<IAuthenticationStatusProvider>(p => p.GetService<AuthenticationStatusProvider>());
            services.AddSingleton<ILoginViewClient>(p => new LoginViewClient(p.GetService<IWebBrowserSizeTracker>()));
            services.AddSingleton<IEulaCheckClient>(_ => new EulaCheckClient());
            services.AddSingleton<IApplicationSettings>(_ => new ApplicationSettings(PersistedSettingsFactory.CreateUserXmlSettingsProvider(), PersistedSettingsFactory.CreateUserXmlSettingsWriter()));
            services.AddSingleton<IUriDisplayClient>(_ => new UriDisplayClient());

            // GetService returns null for an unregistered type, so a missing registration shows up
            // as a null constructor argument rather than an error here.
            services.AddSingleton<IDataAccessProviderFactory>(p => new DataAccessProviderFactory(p.GetService<ICredentialProvider>(), p.GetService<IDataAdapterSettingsProviderFactory>(), p.GetService<IDataAdapterActionExecuter>(), p.GetService<IDataAdapterAccessor>(), p.GetService<IDataAccessCache>()));
            services.AddSingleton<IDataInstanceClient>(p => new CurrentDataInstanceClient(p.GetService<ICurrentInstanceProvider>()));
            services.AddSingleton<IDataAccessClient>(p => new DataAccessClient(p.GetService<IDataAccessProviderFactory>(), p.GetService<IDataInstanceClient>(), p.GetService<IGetConnectionInfoClient>()));
            // The properties are read when this factory first runs, not at registration. The
            // containers they read must be ready by then.
            services.AddSingleton<ICriteriaAccessFactory>(_ => new CriteriaAccessFactory(this.ApplicationClient.LocationManagerAsync, this.DataAccessClient));
            services.AddSingleton<ICoordinateActionClientFactory>(p => new CoordinateActionClientFactory(p.GetService<ICoordinateOperationFactory>(), p.GetService<IUriDisplayClient>()));

            // The spreadsheet clients live in the spreadsheet container; the general services that
            // need them reach them through it.
            services.AddSingleton<ISpreadsheetApplicationClient>(_ => this.ApplicationClient);
            services.AddSingleton<ISpreadsheetApplicationClientAsync>(_ => this.ApplicationClient);
            // This factory runs at first resolve, so the Excel container must be built before
            // anything asks for ILocationProviderAsync.
            services.AddSingleton<ILocationProviderAsync>(_ => this.ExcelServiceProvider.GetService<LocationProvider>());
            // The catalog loads every file in the add-in's base directory that matches the name.
            // If there are none, the catalog is empty and there are no upgrade steps.
            services.AddSingleton<IDocumentUpgrader>(p => new DocumentUpgrader(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, UpgradeAssemblies), p.GetService<IInstanceDataProvider>()));
            // CurrentDispatcher belongs to whichever thread first resolves this client, and
            // creates one if that thread has none. It must first be resolved on Excel's UI thread.
            services.AddSingleton<IReportMessageClient>(p => new ReportMessageListClient(new MainThreadDispatcher(System.Windows.Threading.Dispatcher.CurrentDispatcher), this.MessageListTaskPaneContainerClient, p.GetService<IApplicationSettings>().MessageSettings));
            // The ribbon client is registered further down. Registration order doesn't matter
            // because factories run only when resolved.
            services.AddSingleton<IFeatureAvailabilityClient>(p => new FeatureAvailabilityClient(p.GetService<ISpreadsheetRibbonClient>()));
            // This is registered by its concrete type only, and RefreshRunner asks for it by that
            // type.
            services.AddSingleton(p => new ReportRefreshClientFactory(p.GetService<IDataAccessClient>(), p.GetService<ICredentialProvider>(), p.GetService<IGetConnectionInfoClient>(), p.GetService<IDataAdapterAccessor>(), p.GetService<IDataAdapterActionExecuter>(), p.GetService<IDocumentManager>()));
            services.AddSingleton<IRefreshRunner>(p => new RefreshRunner(p.GetService<ApplicationSession>(), this.ApplicationClient, p.GetService<IReportMessageClient>(), p.GetService<IFeatureAvailabilityClient>(), p.GetService<ReportRefreshClientFactory>()));
            services.AddSingleton<IApplicationDataStorage>(p => new ApplicationDataStorage(p.GetService<IDocumentManager>(), p.GetService<IDataAccessClient>(), p.GetService<IDocumentUpgrader>(), this.ApplicationClient, p.GetService<IReportMessageClient>(), p.GetService<IApplicationSettings>()));

            // The task panes and the dialogs shown in them.
            services.AddSingleton(p => new FindReplaceTaskPaneContainerClient(this.ApplicationClient, customTaskPanes, p.GetService<ApplicationSession>()));
            services.AddSingleton<IFindReplaceClient>(p => new FindReplaceClient(p.GetService<FindReplaceTaskPaneContainerClient>()));
            services.AddSingleton<IReportHighlightViewModel>(p => new ReportHighlightViewModel(p.GetService<ApplicationSession>(), this.ApplicationClient));
            // The task pane container is not registered; one is created inside this factory for
            // the single IManageGroupsClient.
            services.AddSingleton<IManageGroupsClient>(p => new ManageGroupsClient(new ManageGroupsTaskPaneContainerClient(this.ApplicationClient, customTaskPanes, p.GetService<ApplicationSession>(), p.GetService<IReportHighlightViewModel>())));
            services.AddSingleton(p => new ElementsTaskPaneContainerClient(customTaskPanes, p.GetService<ApplicationSession>(), p.GetService<IDataAccessClient>(), this.ApplicationClient, p.GetService<ISpreadsheetRibbonClient>(), p.GetService<IGetElementsService>(), p.GetService<IFindReplaceClient>(), p.GetService<ICriteriaAccessFactory>()));

            // The view models and the ribbon, which Office asks for.
            services.AddSingleton<ILogOnViewModel>(p => new LogOnViewModel(p.GetService<IEulaCheckClient>(), p.GetService<ApplicationSession>()));
            services.AddSingleton(p => new RibbonViewModel(
                p.GetService<ILogOnViewModel>(),
                p.GetService<IGetElementsService>(),
                p.GetService<IDataAccessClient>(),
                p.GetService<IDataAdapterDefinitionProvider>(),
                p.GetService<ISharedSettingsClient>()));
            services.AddSingleton(p => new ContextMenuViewModel(p.GetService<ILogOnViewModel>()));
            // The ribbon view takes both view models, and those don't take the ribbon client, so
            // resolving it has no cycle.
            services.AddSingleton<ISpreadsheetRibbonClient>(p => new Ribbon.RibbonView(p.GetService<RibbonViewModel>(), p.GetService<ContextMenuViewModel>()));

            this.generalServiceProvider = services.BuildServiceProvider();
        }

        /// <summary>
        /// Builds the application view model over both containers and hands it to the view models
        /// and task panes that work through it.
        /// </summary>
        public ApplicationViewModel CreateApplicationViewModel(ExcelApplication application)
        {
            // Resolved once and passed in both places that take it, so they share the same
            // singleton.
            ElementsTaskPaneContainerClient elementsTaskPaneContainerClient = this.GeneralServiceProvider.GetService<ElementsTaskPaneContainerClient>();
            var applicationViewModel = new ApplicationViewModel(
                this.ApplicationSession,
                this.RibbonViewModel,
                this.ApplicationClient,
                elementsTaskPaneContainerClient,
                this.ReportMessageClient,
                this.LogOnViewModel,
                this.GeneralServiceProvider.GetService<IFindReplaceClient>(),
                this.GeneralServiceProvider.GetService<IManageGroupsClient>(),
                this.GeneralServiceProvider.GetService<IReportHighlightViewModel>(),
                this.DataAdapterManager,
                this.ApplicationClient.CellReferenceDataSource,
                this.GeneralServiceProvider.GetService<IRefreshRunner>(),
                this.ApplicationClient.LocationManager,
                elementsTaskPaneContainerClient,
                this.ApplicationDataStorage,
                this.DataAccessClient,
                this.CoordinateActionClientFactory);

            // The ribbon and log-on view models share one updater.
            var applicationUpdater = new ExcelApplicationUpdater(application, this.ConfigurationManagerSettingsProvider);
            // These view models were built by the container before the application view model
            // existed, so they get it through setters instead of their constructors.
            this.RibbonViewModel.SetApplicationClients(this.CriteriaAccessFactory, this.GeneralServiceProvider.GetService<IFindReplaceClient>(), this.GeneralServiceProvider.GetService<IManageGroupsClient>(), this.ReportMessageClient);
            this.RibbonViewModel.SetApplicationViewModel(applicationViewModel);
            this.RibbonViewModel.SetApplicationUpdater(applicationUpdater);
            this.LogOnViewModel.SetApplicationUpdater(applicationUpdater);
            this.ContextMenuViewModel.SetApplicationViewModel(applicationViewModel);
            elementsTaskPaneContainerClient.SetApplicationViewModel(applicationViewModel);
            this.GeneralServiceProvider.GetService<FindReplaceTaskPaneContainerClient>().SetApplicationViewModel(applicationViewModel);
            return applicationViewModel;
        }

        /// <summary>
        /// Releases both containers and what they created.
        /// </summary>
        public void Dispose()
        {
            (this.excelServiceProvider as IDisposable)?.Dispose();
            (this.generalServiceProvider as IDisposable)?.Dispose();
            // Clearing the fields lets ConfigureGeneralServices run again. A second Dispose does
            // nothing, because the casts then give null.
            this.excelServiceProvider = null;
            this.generalServiceProvider = null;
        }
    }
}
