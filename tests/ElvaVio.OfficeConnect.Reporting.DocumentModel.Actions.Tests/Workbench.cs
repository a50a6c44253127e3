using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using Excel = Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions.Tests
{
    /// <summary>
    /// What the Reporting add-in has in hand when it runs a document model action: the Excel
    /// (stand-in) application with one workbook, the add-in's application client over it, the
    /// document manager, and the mock adapter's instance and elements.
    /// </summary>
    internal sealed class Workbench
    {
        private static readonly Lazy<(DataInstance, ReportElementResult)> MockData = new Lazy<(DataInstance, ReportElementResult)>(LoadMockData);

        public Workbench()
        {
            DocumentDefinitionAccessor.SetLoader(new DocumentDefinitionProvider());
            this.Application = new Excel.ApplicationClass();
            this.Application.Workbooks.Add();
            this.ApplicationClient = new ApplicationClient(this.Application, null, null, this.Settings, null, null);
            this.Book = (IWorkbookClientAsync)this.ApplicationClient.GetActiveWorkbookClient();
            (this.Instance, this.Elements) = MockData.Value;
        }

        public Excel.ApplicationClass Application { get; }

        public ApplicationClient ApplicationClient { get; }

        public IWorkbookClientAsync Book { get; }

        public DocumentManager DocumentManager { get; } = new DocumentManager();

        public IApplicationSettings Settings { get; } = new ApplicationSettings(PersistedSettingsFactory.CreateUserXmlSettingsProvider());

        public DataInstance Instance { get; }

        public ReportElementResult Elements { get; }

        public ReportElementNode Tree(string name) => this.Elements.ElementTrees.Single(t => t.Value.Name == name);

        public static EntityIdentityInfo Entity(ReportElementNode node) =>
            new EntityIdentityInfo { Identity = (ReportElementIdentity)node.Value.Id, Name = node.Value.Name, IsSelectable = true };

        /// <summary>
        /// A cell of the active sheet (row and column as the location infos count them).
        /// </summary>
        public static ILocationInfo Cell(int row, int column) =>
            new CellLocationInfo(new CellAddress(row, column), new SheetInfo(Guid.Empty, 1, "Sheet1"), "Book1", LocationInfo.DefaultLocationCategory);

        /// <summary>
        /// The report sheet behind the workbook's first worksheet.
        /// </summary>
        public async Task<Sheet> ReportSheetAsync()
        {
            var document = await this.DocumentManager.GetDocumentAsync(this.Book);
            return document?.GetSheet(await (await this.Book.GetWorksheetClientAsync("Sheet1")).GetSheetIdAsync());
        }

        /// <summary>
        /// Excel activates a visible sheet when the active one is made very hidden (as the location
        /// map sheet is on the first apply); the stand-in leaves the hidden sheet active.
        /// </summary>
        public void ActivateReportSheet() => ((Excel.Worksheet)this.Application.ActiveWorkbook.Worksheets["Sheet1"]).Activate();

        public async Task<ReportPart> PartAtAsync(int row, int column)
        {
            var sheet = await this.ReportSheetAsync();
            var location = await LocationHelper.GetLocationAsync(this.Book.LocationManagerAsync, await this.Book.GetNameAsync(), sheet.Id, row, column);
            return sheet.GetDefinition<ReportSheetDefinition>()?.GetPart(location);
        }

        private static (DataInstance, ReportElementResult) LoadMockData()
        {
            // The loader reads the DataAdapters folder of the working folder (the add-in's folder).
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // As the add-in's start-up does (AddWindowsClients).
            DataAdapterDefinitionProvider.InitializeInstance(new CompositionDataAdapterLoader());
            var accessor = new DataAdapterAccessor(new NoSettings(), new CompositionDataAdapterLoader());
            var adapter = accessor.GetAdapter(0, new ConnectionInfo(new Uri("http://localhost/mock"), 0), false);
            adapter.ValidateCredentialAsync(new UserCredential("mock.user", "secret")).GetAwaiter().GetResult();
            var instance = adapter.GetDataInstancesAsync().GetAwaiter().GetResult().GetDefaultInstance();
            return (instance, adapter.RetrieveReportElementsAsync(instance, false, CancellationToken.None).GetAwaiter().GetResult());
        }

        private sealed class NoSettings : IDataAdapterSettingsProviderFactory
        {
            public ISettingsProvider CreateSettingsProvider(int identifier) => null;
        }
    }
}
