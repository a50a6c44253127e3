/*
 * Holds two dependency-injection containers for the add-in, a general one and an Excel-bound one,
 * and exposes their services through properties that resolve on first use. Most properties keep
 * the first instance they get in a backing field, so later reads skip the container.
 * ConfigureExcelServices builds the Excel container once from the running Excel application and
 * its task pane collection. Its factories reach back into the general container when they run, so
 * the general provider must be set before any Excel service is first resolved.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using System;
using System.Windows;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.Common.Windows;
using ElvaVio.OfficeConnect.Clients;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Clients.Windows;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.ViewModels;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.Reporting.DataAdapter;

namespace CrossfireDesigner
{
    internal partial class AddInInitialization
    {
        /// <summary>
        /// Both providers start null. The guarded properties below throw until they are assigned.
        /// </summary>
        private IServiceProvider generalServiceProvider;
        private IServiceProvider excelServiceProvider;

        private ApplicationSession applicationSession;
        private GetElementsService getElementsService;
        private LogOnViewModel logOnViewModel;
        private RibbonViewModel ribbonViewModel;
        private ContextMenuViewModel contextMenuViewModel;
        private ISpreadsheetRibbonClient ribbonClient;
        private InstanceDataService instanceDataService;
        private SharedSettingsClient sharedSettingsClient;
        private ApplicationSettings applicationSettings;
        private LoginViewClient loginViewClient;
        private DataAdapterManager dataAdapterManager;
        private IApplicationDataStorage applicationDataStorage;
        private ISettingsProvider configurationManagerSettingsProvider;
        private IReportMessageClient reportMessageClient;
        
        

        /// <summary>
        /// If the container returns null, nothing is cached, so the next read asks the container
        /// again.
        /// </summary>
        public ApplicationSession ApplicationSession => applicationSession ?? (applicationSession = this.GeneralServiceProvider.GetService<ApplicationSession>());
        /// <summary>
        /// These properties look up the interface and cast the result to the concrete class. An
        /// interface registered to a different implementation would throw InvalidCastException
        /// here.
        /// </summary>
        public GetElementsService GetElementsService => this.getElementsService ?? (this.getElementsService = (GetElementsService)this.GeneralServiceProvider.GetService<IGetElementsService>());
        public LogOnViewModel LogOnViewModel => this.logOnViewModel ?? (this.logOnViewModel = (LogOnViewModel)this.GeneralServiceProvider.GetService<ILogOnViewModel>());
        public RibbonViewModel RibbonViewModel => this.ribbonViewModel ?? (this.ribbonViewModel = this.GeneralServiceProvider.GetService<RibbonViewModel>());
        public ContextMenuViewModel ContextMenuViewModel => this.contextMenuViewModel ?? (this.contextMenuViewModel = this.GeneralServiceProvider.GetService<ContextMenuViewModel>());
        public ISpreadsheetRibbonClient RibbonClient => this.ribbonClient ?? (this.ribbonClient = this.GeneralServiceProvider.GetService<ISpreadsheetRibbonClient>());
        public InstanceDataService InstanceDataService => instanceDataService ?? (instanceDataService = this.GeneralServiceProvider.GetService<InstanceDataService>());
        public SharedSettingsClient SharedSettingsClient => sharedSettingsClient ?? (sharedSettingsClient = (SharedSettingsClient)this.GeneralServiceProvider.GetService<ISharedSettingsClient>());
        public ApplicationSettings ApplicationSettings => this.applicationSettings ?? (this.applicationSettings = (ApplicationSettings)this.GeneralServiceProvider.GetService<IApplicationSettings>());
        public LoginViewClient LoginViewClient => this.loginViewClient ?? (this.loginViewClient = (LoginViewClient)this.GeneralServiceProvider.GetService<ILoginViewClient>());
        public DataAdapterManager DataAdapterManager => this.dataAdapterManager ?? (this.dataAdapterManager = this.GeneralServiceProvider.GetService<DataAdapterManager>());
        public IApplicationDataStorage ApplicationDataStorage => this.applicationDataStorage ?? (this.applicationDataStorage = this.GeneralServiceProvider.GetService<IApplicationDataStorage>());
        /// <summary>
        /// Resolves the concrete ConfigurationManagerSettingsProvider registration, not
        /// ISettingsProvider, and caches it under the interface type.
        /// </summary>
        public ISettingsProvider ConfigurationManagerSettingsProvider => this.configurationManagerSettingsProvider ?? (this.configurationManagerSettingsProvider = this.GeneralServiceProvider.GetService<ConfigurationManagerSettingsProvider>());
        public IReportMessageClient ReportMessageClient => this.reportMessageClient ?? (this.reportMessageClient = this.GeneralServiceProvider.GetService<IReportMessageClient>());
        /// <summary>
        /// Has no backing field, so each read asks the container. The lifetime of the registration
        /// decides whether the same instance comes back.
        /// </summary>
        public IDataAccessClient DataAccessClient => this.GeneralServiceProvider.GetService<IDataAccessClient>();
        public ICoordinateActionClientFactory CoordinateActionClientFactory => this.GeneralServiceProvider.GetService<ICoordinateActionClientFactory>();
        
        /// <summary>
        /// Comes from the Excel container, so reading it before ConfigureExcelServices has run
        /// throws InvalidOperationException.
        /// </summary>
        public ApplicationClient ApplicationClient => this.applicationClient ?? (this.applicationClient = this.ExcelServiceProvider.GetService<ApplicationClient>());
        public ICriteriaAccessFactory CriteriaAccessFactory => this.GeneralServiceProvider.GetService<ICriteriaAccessFactory>();
        public MessageListTaskPaneContainerClient MessageListTaskPaneContainerClient => this.messageListTaskPaneContainerClient ?? (this.messageListTaskPaneContainerClient = this.ExcelServiceProvider.GetService<MessageListTaskPaneContainerClient>());
        

        /// <summary>
        /// Fails fast with a clear message rather than returning null, which would give a
        /// NullReferenceException later at some call site.
        /// </summary>
        private IServiceProvider GeneralServiceProvider
        {
            get
            {
                if (this.generalServiceProvider == null)
                {
                    throw new InvalidOperationException("Service provider has not been initialized.");
                }

                return this.generalServiceProvider;
            }
        }

        private IServiceProvider ExcelServiceProvider
        {
            get
            {
                if (this.excelServiceProvider == null)
                {
                    throw new InvalidOperationException("Service provider has not been initialized.");
                }

                return this.excelServiceProvider;
            }
        }
        
        
        /// <summary>
        /// Call this once, after Excel has started and its task panes exist. A second call throws
        /// rather than replacing the singletons other code may already hold.
        /// </summary>
        public void ConfigureExcelServices(Microsoft.Office.Interop.Excel.Application application, CustomTaskPaneCollection customTaskPanes)
        {
            Throw.IfNull(application, nameof(application));
            Throw.IfNull(customTaskPanes, nameof(customTaskPanes));

            // Only the Excel provider is checked here. The general provider is not needed until a
            // factory first runs.
            if (this.excelServiceProvider != null)
            {
                throw new InvalidOperationException("Service provider has already been initialized.");
            }

            var services = new ServiceCollection();

            // Registrations are factories, so nothing is built until the first resolution.
            services.AddSingleton(_ => new LocationProvider(application));
            // Forwards the interface to the concrete singleton, so ILocationProvider and
            // LocationProvider give the same instance rather than two.
            services.AddSingleton<ILocationProvider, LocationProvider>(_ => _.GetService<LocationProvider>());

            // The general container is read inside the factory, at the first resolution, not at
            // registration. If the general provider is still unset then, that resolution throws
            // InvalidOperationException.
            services.AddSingleton(_ => new ApplicationClient(application, this.GeneralServiceProvider.GetService<ISpreadsheetRibbonClient>(), this.GeneralServiceProvider.GetService<ILocationManager>(), this.GeneralServiceProvider.GetService<IApplicationSettings>(), this.GeneralServiceProvider.GetService<ConfigurationManagerSettingsProvider>(), _.GetService<ILocationProvider>()));
            // Forwarding keeps one ApplicationClient behind both the concrete type and
            // ISpreadsheetApplicationClient.
            services.AddSingleton<ISpreadsheetApplicationClient, ApplicationClient>(_ => _.GetService<ApplicationClient>());

            // Resolving this builds the ApplicationClient first, so it pulls in the same
            // general-container dependencies.
            services.AddSingleton(_ => new MessageListTaskPaneContainerClient(_.GetService<ApplicationClient>() as ISpreadsheetApplicationClient, customTaskPanes));
            
            // Assigned last, so a Throw.IfNull failure above leaves the provider unset and the
            // call can be repeated.
            this.excelServiceProvider = services.BuildServiceProvider();
        }
    }
}
