using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Controller.Tests
{
    /// <summary>
    /// The report cells of saved locations, as Clear Data asks for them.
    /// </summary>
    public class ReportCellProviderTests
    {
        /// <summary>
        /// A report row gives each of its intersections with the report columns, the one that has a
        /// cell part of its own included.
        /// </summary>
        [Fact]
        public void ARowGivesEachOfItsReportCellsIncludingThoseWithACellPart()
        {
            var document = new Document { Name = "Book1" };
            var sheet = document.AddSheet("Report");
            var definition = new ReportSheetDefinition();
            sheet.AddDefinition(definition);
            var sheetInfo = new SheetInfo(sheet.Id, 1, sheet.Name);
            var row = LocationFactory.Create(new RowLocationInfo(3, sheetInfo, "Book1"));
            definition.AddPart(row, new ReportCriteria());
            definition.AddPart(LocationFactory.Create(new ColumnLocationInfo(2, sheetInfo, "Book1")), new ReportCriteria());
            definition.AddPart(LocationFactory.Create(new ColumnLocationInfo(3, sheetInfo, "Book1")), new ReportCriteria());
            definition.AddPart(LocationFactory.Create(new CellLocationInfo(new CellAddress(3, 3), sheetInfo, "Book1", LocationInfo.DefaultLocationCategory)), new ReportCriteria());

            var cells = new ReportCellProvider().GetReportCellAddresses(sheet, new[] { row });

            Assert.Equal(new[] { new CellAddress(3, 2), new CellAddress(3, 3) }, cells.OrderBy(c => c.Column));
        }
    }
}
