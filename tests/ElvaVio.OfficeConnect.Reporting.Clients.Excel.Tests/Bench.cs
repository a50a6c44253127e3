using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Windows.Configuration;
using XL = Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Tests
{
    /// <summary>
    /// The Excel (stand-in) application with one workbook whose first sheet is a report sheet, and
    /// the add-in's application client over it, as the Reporting add-in has them.
    /// </summary>
    internal sealed class Bench
    {
        static Bench()
        {
            // As the add-in's start-up does (ClientInitialization).
            ApplicationRegistry.Initialize(ProductIdentity.Excel, null);
        }

        public Bench()
        {
            this.Application = new XL.ApplicationClass();
            this.Application.Workbooks.Add();
            this.ApplicationClient = new ApplicationClient(this.Application, null, null, null, null, null);
            this.Book = (IWorkbookClientAsync)this.ApplicationClient.GetActiveWorkbookClient();
            this.SheetInfo = this.AddReportSheetAsync("Sheet1").GetAwaiter().GetResult();
        }

        public XL.ApplicationClass Application { get; }

        public ApplicationClient ApplicationClient { get; }

        public IWorkbookClientAsync Book { get; }

        public string BookName => this.Application.ActiveWorkbook.Name;

        public SheetInfo SheetInfo { get; }

        public ICellReferenceInfoDataSource DataSource => this.ApplicationClient.CellReferenceDataSource;

        public XL.Worksheet Worksheet(string name) => (XL.Worksheet)this.Application.ActiveWorkbook.Worksheets[name];

        /// <summary>
        /// Gives the worksheet a reporting sheet key (adding the worksheet when there is none of the name).
        /// </summary>
        public async Task<SheetInfo> AddReportSheetAsync(string name)
        {
            if (!this.Application.ActiveWorkbook.Worksheets.OfType<XL.Worksheet>().Any(w => w.Name == name))
            {
                var added = (XL.Worksheet)this.Application.ActiveWorkbook.Worksheets.Add();
                added.Name = name;
            }

            var sheet = await this.Book.GetWorksheetClientAsync(name);
            var key = Guid.NewGuid();
            await sheet.SetSheetIdAsync(key);
            return new SheetInfo(key, this.Worksheet(name).Index, name);
        }

        public CellLocationInfo Cell(int row, int column, SheetInfo sheet = null) =>
            new CellLocationInfo(new CellAddress(row, column), sheet ?? this.SheetInfo, this.BookName, LocationInfo.DefaultLocationCategory);

        public CellLocationInfo Row(int row) => new RowLocationInfo(row, this.SheetInfo, this.BookName, LocationInfo.DefaultLocationCategory);

        public CellLocationInfo Column(int column) => new ColumnLocationInfo(column, this.SheetInfo, this.BookName, LocationInfo.DefaultLocationCategory);

        /// <summary>
        /// Stores the locations as the add-in does (through the application client's location manager)
        /// and returns their keys.
        /// </summary>
        public async Task<int[]> StoreAsync(params CellLocationInfo[] cells)
        {
            var results = await this.ApplicationClient.LocationManager.CreateLocationsAsync(cells.Select(c => new CreateLocationArguments(c)));
            return results.Select(r => ((CellReferenceLocationInfo)r.Location.LocationInfo).Key).ToArray();
        }

        public async Task<CellReferenceLocationInfoCollection> StoredAsync(SheetInfo sheet = null) =>
            await this.DataSource.GetLocationInfoCollectionAsync(this.BookName, sheet ?? this.SheetInfo);
    }
}
