using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Reporting.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Dispatcher = System.Windows.Threading.Dispatcher;
using ExcelApplication = Microsoft.Office.Interop.Excel.Application;
using ICellReferenceInfoDataSource = ElvaVio.OfficeConnect.Locations.Spreadsheet.ICellReferenceInfoDataSource;
using ILocationManager = ElvaVio.OfficeConnect.Locations.ILocationManager;
using LocationManager = ElvaVio.OfficeConnect.Locations.Spreadsheet.LocationManager;
using Win32Window = ElvaVio.Common.Windows.Win32Window;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// Construction, event wiring and the dialog clients of the Excel application client.
    /// </summary>
    public sealed partial class ApplicationClient
    {
        /// <summary>
        /// The main window of Excel; the parent of the dialogs. Replaced when Excel recreates it.
        /// </summary>
        private ExcelApplicationWindow applicationWindow;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationClient"/> class.
        /// </summary>
        /// <param name="application">The Excel application.</param>
        /// <param name="ribbonClient">The ribbon client.</param>
        /// <param name="locationManager">The location manager; when none is given, one over the workbooks' hidden location sheets is created.</param>
        /// <param name="applicationSettings">The application settings.</param>
        /// <param name="settingsProvider">The settings provider.</param>
        /// <param name="locationProvider">The provider of the selected locations.</param>
        public ApplicationClient(ExcelApplication application, ISpreadsheetRibbonClient ribbonClient, ILocationManager locationManager, IApplicationSettings applicationSettings, ISettingsProvider settingsProvider, ILocationProvider locationProvider)
        {
            this.application = Throw.IfNull(application, nameof(application));
            RibbonClient = ribbonClient;
            ApplicationSettings = applicationSettings;
            SettingsProvider = settingsProvider;
            LocationProvider = locationProvider;

            // The client is created on Excel's thread; work is marshalled back to it.
            dispatcher = Dispatcher.CurrentDispatcher;
            suppressionLocationClients = new Dictionary<Identity, SuppressionLocationsClient>();
            reportSheetClientsCache = new ConcurrentDictionary<string, WorksheetCache>(StringComparer.OrdinalIgnoreCase);

            applicationWindow = new ExcelApplicationWindow(application, ExcelApplicationWindowId);
            applicationWindow.Destroyed += ApplicationWindowDestroyed;
            DialogClient = new DialogClient(new Win32Window(applicationWindow.WindowHandle));

            // The hidden sheets hold the location maps; the location manager reads them through
            // the cell reference data source.
            HiddenSheetClient = new HiddenSheetClient(this, Constants.ReportingLocationMapSheetName);
            CellReferenceDataSource = new CellReferenceDataSource(this);
            LocationManager = locationManager ?? new LocationManager(CellReferenceDataSource);

            application.SheetCalculate += FireSheetCalculate;
            application.SheetActivate += FireSheetActivate;
        }

        /// <summary>
        /// Gets the data source of the cell references that keeps the locations of the workbooks.
        /// </summary>
        public ICellReferenceInfoDataSource CellReferenceDataSource { get; }

        /// <inheritdoc />
        public ICopyMoveSheetClient CopyMoveSheetClient => new CopyMoveSheetClient(this, applicationWindow);

        /// <inheritdoc />
        public ICoordinatePivotClient CoordinatePivotClient => new CoordinatePivotClient(applicationWindow);

        /// <inheritdoc />
        public IDocumentPropertiesClient GetDocumentPropertiesClient(bool areGroupsSupported, bool isSetValuesSupported)
        {
            return new DocumentPropertiesClient(applicationWindow, areGroupsSupported, isSetValuesSupported);
        }

        /// <inheritdoc />
        public ISelectionPropertiesClient GetSelectionPropertiesClient()
        {
            return new SelectionPropertiesClient(applicationWindow);
        }

        /// <inheritdoc />
        public ILabelDefinitionsClient GetLabelDefinitionsClient()
        {
            return new LabelDefinitionsClient(applicationWindow);
        }

        /// <inheritdoc />
        public IProgressClient GetProgressClient(bool isModal, string title, CancellationTokenSource cancellationTokenSource)
        {
            return new ProgressClient(isModal, applicationWindow, title, cancellationTokenSource);
        }

        /// <inheritdoc />
        public IProgressClient GetProgressClient(bool isModal, string title)
        {
            return new ProgressClient(isModal, applicationWindow, title);
        }

        /// <inheritdoc />
        public IProgressClient GetProgressClient(bool isModal, string title, IKeyedDetailedProgressStatusInfoProvider statusInfoProvider, CancellationTokenSource cancellationTokenSource)
        {
            return new ProgressClient(isModal, applicationWindow, statusInfoProvider, title, cancellationTokenSource);
        }

        /// <inheritdoc />
        public void StartDragDrop()
        {
            // While a drag and drop runs, a change Excel makes to the sheet is undone.
            application.SheetChange -= OnSheetChange;
            application.SheetChange += OnSheetChange;
        }

        /// <inheritdoc />
        public void StopDragDrop()
        {
            application.SheetChange -= OnSheetChange;
        }
    }
}
