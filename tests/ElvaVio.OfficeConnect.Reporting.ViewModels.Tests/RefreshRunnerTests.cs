/*
 * Tests the RefreshRunner checks that decide whether the Refresh commands are available, for
 * sheets and for a selected range. Each test builds a Bench through CreateAsync, which logs in the
 * shared session and opens a new workbook. It then runs an ApplyMultipleLocationAction that puts
 * an account and its first child on rows 2 and 3 and two scenarios on columns B and C of Sheet1.
 * The tests change one thing (a plain workbook, a protected sheet, a logged-out session or the
 * selection) and compare the runner's answers with the expected one. NoMessages and NoFeatures are
 * do-nothing clients the runner's constructor needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Clients.Windows;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Operations;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Reporting.Services.Bridge;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels.Tests
{
    /// <summary>
    /// The refresh checks behind the ribbon's Refresh buttons (RefreshRunner, as the add-in
    /// registers it), on an Excel (stand-in) workbook whose first sheet holds a report made with
    /// the Apply command on the mock adapter.
    /// </summary>
    public class RefreshRunnerTests
    {
        [Theory]
        [InlineData("report", true)]
        [InlineData("plain workbook", false)]
        [InlineData("protected sheet", false)]
        [InlineData("logged out", false)]
        public async Task ASheetCanBeRefreshedOnlyWhenItHoldsAnEditableReportWhileLoggedIn(string state, bool canRefresh)
        {
            Bench bench = await Bench.CreateAsync();
            IWorkbookClient book = bench.Book;
            // Each case except "report" breaks one condition for refresh; "report" leaves the
            // bench as built.
            switch (state)
            {
                case "plain workbook":
                    // The new workbook becomes active and holds no report, so book is pointed at
                    // it instead.
                    bench.Application.Workbooks.Add();
                    book = bench.ApplicationClient.GetActiveWorkbookClient();
                    break;
                case "protected sheet":
                    ((Excel.Worksheet)bench.Application.ActiveSheet).Protect();
                    break;
                case "logged out":
                    // Logging out changes the shared session; the finally block logs back in.
                    bench.Session.InvalidateSession();
                    bench.Session.Close(false);
                    break;
            }

            try
            {
                // All three sheet checks must agree, and no refresh may be in progress since none
                // was started.
                Assert.Equal(canRefresh, bench.Runner.CanRefreshActiveSheet(book));
                Assert.Equal(canRefresh, bench.Runner.CanRefreshSelectedSheets(book));
                Assert.Equal(canRefresh, bench.Runner.CanRefreshSheets(book, book.WorksheetClients.Where(s => s.IsReportingSheet)));
                Assert.False(bench.Runner.IsRefreshInProgress(book));
            }
            finally
            {
                // Restores the shared session for later tests; Initialize must succeed.
                if (!bench.Session.IsLoggedIn)
                {
                    Assert.True(bench.Session.Initialize());
                }
            }
        }

        /// <summary>
        /// Rows 2:3 and columns B:C are exactly the report's rows and columns. 7:8 lies outside the
        /// report, B2:C3 is a block of cells rather than whole rows or columns, and 2:2,B:B mixes a
        /// row with a column.
        /// </summary>
        [Theory]
        [InlineData("2:3", true)]
        [InlineData("B:C", true)]
        [InlineData("7:8", false)]
        [InlineData("B2:C3", false)]
        [InlineData("2:2,B:B", false)]
        public async Task ARangeCanBeRefreshedWhenOnlyRowsOrOnlyColumnsOfTheReportAreSelected(string selection, bool canRefresh)
        {
            Bench bench = await Bench.CreateAsync();

            ((Excel.Worksheet)bench.Application.ActiveSheet).Range[selection].Select();

            Assert.Equal(canRefresh, bench.Runner.CanRefreshSelectedRange(bench.Book));
        }

        private sealed class Bench
        {
            public Excel.ApplicationClass Application { get; private set; }

            public ApplicationClient ApplicationClient { get; private set; }

            public IWorkbookClient Book { get; private set; }

            public ApplicationSession Session { get; private set; }

            public RefreshRunner Runner { get; private set; }

            public static async Task<Bench> CreateAsync()
            {
                IServiceProvider provider = AddInServices.Provider;
                var settingsProvider = provider.GetService<ConfigurationManagerSettingsProvider>();
                var settings = new ApplicationSettings(PersistedSettingsFactory.CreateUserXmlSettingsProvider());
                var bench = new Bench { Session = provider.GetService<ApplicationSession>() };
                // Logs in only if no earlier test already has; the session comes from the add-in's
                // shared provider.
                Assert.True(bench.Session.IsLoggedIn || bench.Session.Initialize());
                // Elements are read through a data session under a fresh random identity, separate
                // from the workbook's.
                ReportElementResult elements = bench.Session.GetDataSession(new StringIdentity(Guid.NewGuid().ToString())).GetElements();

                bench.Application = new Excel.ApplicationClass();
                bench.Application.Workbooks.Add();
                // The ribbon client argument is null here.
                bench.ApplicationClient = new ApplicationClient(bench.Application, null, provider.GetService<ILocationManager>(), settings, settingsProvider, new LocationProvider(bench.Application));
                bench.Book = bench.ApplicationClient.GetActiveWorkbookClient();
                bench.Runner = new RefreshRunner(bench.Session, bench.ApplicationClient, new NoMessages(), new NoFeatures(), provider.GetService<ReportRefreshClientFactory>());

                // Apply: an account to rows 2 and 3 and a scenario to columns B and C of Sheet1.
                ReportElementNode Tree(string name) => elements.ElementTrees.Single(t => t.Value.Name == name);
                // An account with at least two children; it goes on row 2 and its first child on
                // row 3.
                ReportElementNode accounts = Tree("Accounts").Children.First(n => n.Children.Count() >= 2);
                List<ReportElementNode> scenarios = Tree("Scenarios").Children.ToList();
                var sheet = new SheetInfo(Guid.Empty, 1, "Sheet1");
                // TotalLocationCount matches the four locations added below.
                var input = new ApplyActionInput { Instance = bench.Session.CurrentInstance, ReportDate = new DateTime(2015, 6, 30), TotalLocationCount = 4 };
                // Each pair adds an element identity and its location in the same step, so the two
                // lists line up index for index.
                foreach (var (node, location) in new (ReportElementNode, ILocationInfo)[]
                {
                    (accounts, new RowLocationInfo(2, sheet, "Book1")),
                    (accounts.Children.First(), new RowLocationInfo(3, sheet, "Book1")),
                    (scenarios[0], new ColumnLocationInfo(2, sheet, "Book1")),
                    (scenarios[1], new ColumnLocationInfo(3, sheet, "Book1")),
                })
                {
                    input.EntityIdentityInfoList.Add(new EntityIdentityInfo { Identity = (ReportElementIdentity)node.Value.Id, Name = node.Value.Name, IsSelectable = true });
                    input.Locations.Add(location);
                }

                // The workbook client is cast to its async interface for the action.
                var apply = new ApplyMultipleLocationAction((IWorkbookClientAsync)bench.Book, provider.GetService<DocumentManager>(), input, new ReportInstanceInfo(bench.Session.CurrentInstance), ReplacePromptResponse.None, settings);
                // The action must end in Success, or the bench has no report. Sheet1 is then
                // activated so that the runner's active-sheet checks look at the report.
                Assert.Equal(ActionEndState.Success, (await apply.ExecuteAsync()).EndState);
                ((Excel.Worksheet)bench.Application.ActiveWorkbook.Worksheets["Sheet1"]).Activate();
                return bench;
            }
        }

        /// <summary>
        /// Ignores every message call; the Task-returning ones return completed tasks.
        /// </summary>
        private sealed class NoMessages : IReportMessageClient
        {
            public Task DisplayMessages(IWorkbookClientAsync workbookClient, IEnumerable<ReportMessage> reportMessages) => Task.CompletedTask;

            public Task AddMessages(IWorkbookClientAsync workbookClient, IEnumerable<ReportMessage> reportMessages) => Task.CompletedTask;

            public Task DisplayExistingMessages(Identity workbookIdentity) => Task.CompletedTask;

            public void Close(Identity workbookIdentity)
            {
            }

            public void CleanUp()
            {
            }

            public void ClearMessages(Identity workbookIdentity)
            {
            }
        }

        /// <summary>
        /// Accepts feature availability updates and drops them.
        /// </summary>
        private sealed class NoFeatures : IFeatureAvailabilityClient
        {
            public Task UpdateAvailabilityAsync(IEnumerable<IFeatureEnablement> featureEnablements) => Task.CompletedTask;

            public void UpdateAvailability(IEnumerable<string> enabledFeatures, IEnumerable<string> disabledFeatures)
            {
            }
        }
    }
}
