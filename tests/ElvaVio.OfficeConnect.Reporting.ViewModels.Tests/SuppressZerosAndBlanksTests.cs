/*
 * Builds a small report on the active sheet through the bench and refreshes it twice, checking
 * which rows end up hidden. Row 3 gets an account, row 4 a context and column B a calendar and a
 * scenario member. Each refresh goes through a RefreshRunner, and between the two refreshes the
 * test changes the Suppressions flags on the document's report definition. The runner gets the
 * bench's application client wrapped in a Forwarder whose handler gives Nothing for
 * GetProgressClient and null for every other call.
 */
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services.Bridge;
using ElvaVio.Reporting.DataAdapter;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels.Tests
{
    public partial class ReportBuildingTests
    {
        /// <summary>
        /// Hide Zeros And Blanks (the document's zero and blank rows suppression) makes a refresh
        /// hide a report row that gets no valid value (a context row without an account: #INVALID), and a refresh without
        /// it shows the row again; the account row stays visible.
        /// </summary>
        [Fact]
        public async Task RefreshHidesTheRowsWithoutValuesWhileZerosAndBlanksAreSuppressed()
        {
            var bench = new Bench();
            bench.Select("3:3");
            Assert.True(await bench.Actions.Apply(new[] { Item(bench.Tree("Accounts").Children.First()) }));
            bench.Select("4:4");
            Assert.True(await bench.Actions.Apply(new[] { Item(bench.Tree("Contexts").Children.First()) }));
            bench.Select("B:B");
            Assert.True(await bench.Actions.Apply(new[] { Item(bench.Tree("Custom Calendar").Children.First()), Item(bench.Tree("Scenarios").Children.First()) }));
            // The handler is matched on the method name only, so a call to GetProgressClient gets
            // Nothing whatever its arguments.
            var client = (ISpreadsheetApplicationClient)new Forwarder(typeof(ISpreadsheetApplicationClient), bench.ApplicationClient, call => call.MethodName == "GetProgressClient" ? Nothing<IProgressClient>() : null).GetTransparentProxy();
            var runner = new RefreshRunner(bench.Session, client, Nothing<IReportMessageClient>(), Nothing<IFeatureAvailabilityClient>(), AddInServices.Provider.GetService<ReportRefreshClientFactory>());
            // The definition is looked up by the workbook's document id. Setting Suppressions on
            // this object is what the next RefreshActiveSheet acts on, as the asserts below show.
            var report = bench.Session.DocumentManager.GetDocument(bench.Book.GetDocumentId()).GetDefinition<ReportDocumentDefinition>();
            var sheet = (Excel.Worksheet)bench.Application.ActiveSheet;

            report.Suppressions = ReportSuppressions.HideRowsWithAllZeros | ReportSuppressions.HideRowsWithNoData;
            await runner.RefreshActiveSheet(bench.Book);
            // Both rows are compared in one array, so a failure shows both states: row 3 (account)
            // stays visible and row 4 (context without an account) is hidden.
            Assert.Equal(new object[] { false, true }, new object[] { sheet.Range["3:3"].EntireRow.Hidden, sheet.Range["4:4"].EntireRow.Hidden });

            report.Suppressions = ReportSuppressions.None;
            await runner.RefreshActiveSheet(bench.Book);
            // After the first refresh only row 4 was hidden, so this checks that a refresh with
            // None unhides it again.
            Assert.False((bool)sheet.Range["4:4"].EntireRow.Hidden);
        }
    }
}
