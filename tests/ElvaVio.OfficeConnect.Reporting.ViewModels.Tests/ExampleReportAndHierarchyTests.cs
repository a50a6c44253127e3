/*
 * Two tests that use ReportBuildingTests' Bench. The first opens a saved example report and loads
 * it into the document manager through ApplicationDataStorage and the upgrader. It then applies
 * elements to a new row and column and checks that a refresh fills their cells. The second expands
 * an account row, then checks how Collapse, Keep Only and Remove Only change the number of rows in
 * the location map. Both call the same service classes the add-in's commands call, with do-nothing
 * proxies for the UI clients.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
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
        /// On the example report (opened from its file as the Excel host opens it, and loaded as
        /// the add-in loads an opened workbook), an account applied to row 6 (with the Actual
        /// scenario, as on the report's rows) and a calendar element applied to column D become part
        /// of the report, and a refresh writes the mock's values into their cells.
        /// </summary>
        [Fact]
        public async Task ApplyingToANewRowAndColumnOfTheExampleReportMakesARefreshFillThem()
        {
            var bench = new Bench();
            // The report is read from the reporting folder beside the test binaries, so it must be
            // copied to the output directory.
            ExcelHost.WorkbookFile.Open(bench.Application, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reporting", "report.xml"));
            IWorkbookClient book = bench.ApplicationClient.GetActiveWorkbookClient();
            // The upgrader's catalog takes only the upgrade assembly from the base directory, so
            // that assembly must sit beside the tests.
            var upgrader = new DocumentUpgrader(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "ElvaVio.OfficeConnect.Reporting.Upgrade.dll"), AddInServices.Provider.GetService<IInstanceDataProvider>());
            var storage = new ApplicationDataStorage(bench.Session.DocumentManager, AddInServices.Provider.GetService<IDataAccessClient>(), upgrader, bench.ApplicationClient, Nothing<IReportMessageClient>(), bench.ApplicationClient.ApplicationSettings);
            // Loading must succeed; everything after works on the loaded report in the active
            // workbook.
            Assert.True(storage.LoadDocument(book, new CurrentDataInstanceClient(bench.Session.GetDataInstanceStateProvider(book.Identity))).IsSuccessful);

            bench.Select("6:6");
            // Single picks the Actual scenario by name, so the Scenarios tree must hold exactly
            // one child with that name, or this throws.
            Assert.True(await bench.Actions.Apply(new[] { Item(bench.Tree("Accounts").Children.First()), Item(bench.Tree("Scenarios").Children.Single(n => n.Value.Name == "Actual")) }));
            bench.Select("D:D");
            // The column element is the second child of the calendar's first child.
            Assert.True(await bench.Actions.Apply(new[] { Item(bench.Tree("Custom Calendar").Children.First().Children.Skip(1).First()) }));
            // Progress requests get a do-nothing client; every other call goes to the real
            // application client.
            var client = (ISpreadsheetApplicationClient)new Forwarder(typeof(ISpreadsheetApplicationClient), bench.ApplicationClient, call => call.MethodName == "GetProgressClient" ? Nothing<IProgressClient>() : null).GetTransparentProxy();
            await new RefreshRunner(bench.Session, client, Nothing<IReportMessageClient>(), Nothing<IFeatureAvailabilityClient>(), AddInServices.Provider.GetService<ReportRefreshClientFactory>()).RefreshActiveSheet(book);

            var sheet = (Excel.Worksheet)bench.Application.ActiveSheet;
            // Cells in the new column D and on the new row 6, including D6 where the two cross,
            // must each hold a nonzero number after the refresh.
            Assert.All(new[] { "D3", "B6", "D6" }, cell => Assert.NotEqual(0d, Assert.IsType<double>(sheet.Range[cell].Value2)));
        }

        /// <summary>
        /// After Expand on an account row, Collapse on the account removes its children's rows,
        /// Keep Only on the first child removes the account's and the other children's rows, and
        /// Remove Only on the second child removes its row.
        /// </summary>
        [Theory]
        [InlineData("Collapse")]
        [InlineData("Keep Only")]
        [InlineData("Remove Only")]
        public async Task CollapseKeepOnlyAndRemoveOnlyActOnTheRowsOfAnExpansion(string command)
        {
            var bench = new Bench();
            // Two or more children are needed so that Keep Only on the first child and Remove Only
            // on the second both have their own rows.
            ReportElementNode account = bench.Tree("Accounts").Children.First(n => n.Children.Count() >= 2);
            bench.Select("3:3");
            Assert.True(await bench.Actions.Apply(new[] { Item(account) }));
            bench.Select("B:B");
            Assert.True(await bench.Actions.Apply(new[] { Item(bench.Tree("Custom Calendar").Children.First()) }));
            // Baseline row count; the final check compares against it.
            int before = bench.Count(true);
            IWorksheetClient sheet = bench.Book.GetActiveWorksheetClient();
            var document = bench.Session.DocumentManager.GetDocument(bench.Book.GetDocumentId());
            Sheet reportSheet = document.GetSheet(sheet.GetSheetId());
            var service = new ReportHierarchyService(bench.Session.DocumentManager, bench.Book.LocationManager, bench.ApplicationClient.SettingsProvider);
            var session = bench.Session.GetDataSession(bench.Book.Identity);
            // The runner is a do-nothing proxy, so none of these commands starts a real refresh.
            var runner = Nothing<IRefreshRunner>();
            service.Expand(session, default, runner, bench.Book, document, sheet, reportSheet.GetDefinition<ReportSheetDefinition>(), new[] { bench.Row(3) }, new HierarchyOptions(HierarchyType.AllGenerations, 1, true, HierarchyExcludeOptions.None, false), false, false, false);
            // Expand to depth 1 adds one row per child; with the account on row 3, its children
            // take rows 4 onward.
            Assert.Equal(account.Children.Count(), bench.Count(true) - before);

            if (command == "Collapse")
            {
                // Collapse is given the account's row 3.
                service.Collapse(session, runner, bench.Book, document, sheet, reportSheet.GetDefinition<ReportSheetDefinition>(), new[] { bench.Row(3) });
            }
            else if (command == "Keep Only")
            {
                // Row 4 holds the first child.
                service.KeepOnly(bench.ApplicationClient, session, runner, bench.Book, document, reportSheet, sheet, new[] { bench.Row(4) });
            }
            else
            {
                // Row 5 holds the second child.
                service.RemoveOnly(bench.ApplicationClient, session, runner, bench.Book, document, reportSheet, sheet, new[] { bench.Row(5) });
            }

            // With n children, Expand added n rows. Collapse removes those n, and Keep Only
            // removes the account's row and the other n − 1 children's rows, also n. Remove Only
            // removes one row, leaving n − 1, for example 2 for an account with 3 children.
            Assert.Equal(command == "Remove Only" ? account.Children.Count() - 1 : 0, bench.Count(true) - before);
        }
    }
}
