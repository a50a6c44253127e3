/*
 * Tests that Expand on an account row, with descendants without data left out, hands its work to a
 * refresh runner, and that the refresh it starts inserts child rows filled with numbers. The test
 * builds a small report with the shared Bench: the account goes on row 3, and a calendar element
 * and a scenario go on column B. It wraps the real RefreshRunner in a Forwarder that captures the
 * task of RefreshAndExpandLocation. Expand is called without awaiting, so the test awaits the
 * captured task itself before counting rows.
 */
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services;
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
        /// Expand on an account row with the application's default setting (descendants without
        /// data left out, so the expansion is dynamic) inserts, through the refresh it runs, the
        /// account's children with data as rows holding the mock's values.
        /// </summary>
        [Fact]
        public async Task DynamicExpandOnAnAccountRowInsertsItsChildrenWithDataThroughTheRefresh()
        {
            var bench = new Bench();
            // An account with two or more children gives Expand something to insert; the final
            // check uses this count only as an upper bound, because children without data may be
            // left out.
            ReportElementNode account = bench.Tree("Accounts").Children.First(n => n.Children.Count() >= 2);
            bench.Select("3:3");
            Assert.True(await bench.Actions.Apply(new[] { Item(account) }));
            bench.Select("B:B");
            Assert.True(await bench.Actions.Apply(new[] { Item(bench.Tree("Custom Calendar").Children.First()), Item(bench.Tree("Scenarios").Children.First()) }));
            // The progress client is answered with a do-nothing proxy; every other call gets null
            // from the answer function and so goes on to the real application client.
            var client = (ISpreadsheetApplicationClient)new Forwarder(typeof(ISpreadsheetApplicationClient), bench.ApplicationClient, call => call.MethodName == "GetProgressClient" ? Nothing<IProgressClient>() : null).GetTransparentProxy();
            var runner = new RefreshRunner(bench.Session, client, Nothing<IReportMessageClient>(), Nothing<IFeatureAvailabilityClient>(), AddInServices.Provider.GetService<ReportRefreshClientFactory>());
            Task refresh = null;
            // Only RefreshAndExpandLocation is intercepted: it runs on the real runner with the
            // test's workbook and the location from the call's second argument, and its task is
            // stored in refresh; that non-null task is also the proxy's answer. Other calls return
            // null from the answer and reach the runner.
            var expandingRunner = (IRefreshRunner)new Forwarder(typeof(IRefreshRunner), runner, call => call.MethodName == nameof(IRefreshRunner.RefreshAndExpandLocation) ? refresh = runner.RefreshAndExpandLocation(bench.Book, (Location)call.Args[1]) : null).GetTransparentProxy();
            // Row count of the location map before Expand; the difference afterwards is the number
            // of rows the expansion inserted.
            int before = bench.Count(true);

            IWorksheetClient sheet = bench.Book.GetActiveWorksheetClient();
            var document = bench.Session.DocumentManager.GetDocument(bench.Book.GetDocumentId());
            // The last HierarchyOptions flag is true here, where the other Expand tests pass
            // false, and Expand gets the intercepting runner rather than a do-nothing one.
            new ReportHierarchyService(bench.Session.DocumentManager, bench.Book.LocationManager, bench.ApplicationClient.SettingsProvider).Expand(
                bench.Session.GetDataSession(bench.Book.Identity), default, expandingRunner, bench.Book, document, sheet, document.GetSheet(sheet.GetSheetId()).GetDefinition<ReportSheetDefinition>(), new[] { bench.Row(3) }, new HierarchyOptions(HierarchyType.AllGenerations, 1, true, HierarchyExcludeOptions.None, true), false, false, false);
            // If Expand never called RefreshAndExpandLocation, refresh would still be null and
            // awaiting it would throw, failing the test.
            await refresh;

            var grid = (Excel.Worksheet)bench.Application.ActiveSheet;
            int inserted = bench.Count(true) - before;
            // At least one row must appear, and no more than the account has children.
            Assert.InRange(inserted, 1, account.Children.Count());
            // Inserted rows start right under the account on row 3, so with 3 inserted rows B4, B5
            // and B6 are checked; each must hold a number written by the refresh.
            Assert.All(Enumerable.Range(4, inserted), r => Assert.IsType<double>(grid.Range["B" + r].Value2));
        }
    }
}
