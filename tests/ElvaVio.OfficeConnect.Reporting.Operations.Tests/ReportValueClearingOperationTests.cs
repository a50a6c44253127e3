using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.Services;
using Xunit;

namespace ElvaVio.OfficeConnect.Reporting.Operations.Tests
{
    /// <summary>
    /// Clear Data on selected locations writes the replacement value into the report's cells.
    /// </summary>
    public class ReportValueClearingOperationTests
    {
        [Fact]
        public async Task ClearingSelectedLocationsWritesWhereTheReportIsAfterRowsWereInserted()
        {
            // The report's cell was at row 3 at the last refresh; a row inserted above it moved it to
            // row 4, which the location update finds.
            int reportRow = 3;
            var updates = Stand<IUpdateLocationsService>.Of((name, args) =>
            {
                reportRow = name == nameof(IUpdateLocationsService.UpdateAsync) ? 4 : reportRow;
                return null;
            });
            var cells = Stand<IReportCellProvider>.Of((name, args) =>
                name == nameof(IReportCellProvider.GetReportCellAddresses) ? new[] { new CellAddress(reportRow, 2) } : null);
            CellValueSheetResult written = null;
            var presentation = Stand<IReportPresentationService>.Of((name, args) =>
            {
                written = (CellValueSheetResult)args[0];
                return null;
            });
            var operation = new ReportValueClearingOperation("Book1", presentation, updates, cells, new Document(), "n/a");

            await operation.ClearAsync(new Sheet(), new Location[] { new CellLocation() });

            var cell = Assert.Single(written.CellResults);
            Assert.Equal(new CellAddress(4, 2), cell.CellAddress);
            Assert.Equal("n/a", cell.StringValue);
        }
    }
}
