/*
 * Tests the path the add-in's pane and ribbon commands take to build a report, and provides the
 * helpers every ReportBuildingTests test uses. Bench logs in the shared session, fetches the
 * element trees, opens a new workbook, and builds the application client and the
 * ElementTreeActionsManager. Tests select ranges through Excel, apply elements wrapped by Item,
 * and run ReportHierarchyService or RefreshRunner. They then count rows or columns in the location
 * map with Count. Nothing and Forwarder are RealProxy clients: Nothing answers every call with a
 * default value, and Forwarder passes calls to a real object unless the test's answer function
 * returns non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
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
    /// <summary>
    /// Building a report and working on it through the classes the elements pane's and the ribbon's
    /// commands call (the pane itself is WPF): applying elements to new rows and columns
    /// (ElementTreeActionsManager), expanding them (ReportHierarchyService with the options the
    /// explore commands give), keep/remove only outside the report (RibbonViewModel) and refreshing
    /// the selection (RefreshRunner), on the mock adapter.
    /// </summary>
    public partial class ReportBuildingTests
    {
        /// <summary>
        /// Both ways of applying must put row 3 and column 2 into the location map and mark the
        /// sheet as a reporting sheet.
        /// </summary>
        [Theory]
        [InlineData("apply")]
        [InlineData("apply children group")]
        public async Task ApplyingToARowAndAColumnNotYetInAReportMakesThemPartOfTheReport(string command)
        {
            var bench = new Bench();
            ReportElementNode account = bench.Tree("Accounts").Children.First(n => n.Children.Count() >= 2);

            bench.Select("3:3");
            if (command == "apply")
            {
                // CanApply must agree before Apply runs.
                Assert.True(await bench.Actions.CanApply(new[] { Item(account) }));
                Assert.True(await bench.Actions.Apply(new[] { Item(account) }));
            }
            else
            {
                // The group command's result is not checked; the location-map assertions at the
                // end cover it.
                await bench.Actions.ApplyImmediateDescendantsAsGroup(new[] { Item(account) });
            }

            bench.Select("B:B");
            Assert.True(await bench.Actions.Apply(new[] { Item(bench.Tree("Custom Calendar").Children.First()) }));

            Assert.True(bench.Book.GetActiveWorksheetClient().IsReportingSheet);
            // Column B is column 2 in the location map.
            Assert.True(bench.Book.LocationManager.ContainsLocation(new ILocationInfo[] { bench.Row(3), bench.Column(2) }));
        }

        /// <summary>
        /// Expand (children, sent as all generations at depth 1), Expand To Level 2, Expand All and
        /// Expand To Leaf Level on an account row and on a year column insert a row or column for
        /// each element they name.
        /// </summary>
        [Theory]
        [InlineData("Expand", true)]
        [InlineData("Expand To Level 2", true)]
        [InlineData("Expand All", true)]
        [InlineData("Expand To Leaf Level", true)]
        [InlineData("Expand", false)]
        [InlineData("Expand To Level 2", false)]
        [InlineData("Expand All", false)]
        [InlineData("Expand To Leaf Level", false)]
        public async Task ExpandInsertsTheElementsItNamesOnAccountRowsAndCalendarColumns(string command, bool row)
        {
            var bench = new Bench();
            // The account needs a grandchild so that Expand To Level 2 and Expand To Leaf Level
            // insert something different from plain Expand.
            ReportElementNode account = bench.Tree("Accounts").Children.First(n => n.Children.Any(c => c.Children.Any()));
            ReportElementNode year = bench.Tree("Custom Calendar").Children.First();
            bench.Select("3:3");
            Assert.True(await bench.Actions.Apply(new[] { Item(account) }));
            bench.Select("B:B");
            Assert.True(await bench.Actions.Apply(new[] { Item(year) }));
            ReportElementNode node = row ? account : year;
            // Each command is paired with its options and the elements it should insert: the
            // children, the children plus grandchildren, all descendants, or only descendants
            // without children. For example, a node with 2 children that each have 3 leaf children
            // gives 2, 8, 8 and 6 new rows or columns.
            var (options, expected) = command switch
            {
                "Expand" => (new HierarchyOptions(HierarchyType.AllGenerations, 1, true, HierarchyExcludeOptions.None, false), node.Children),
                "Expand To Level 2" => (new HierarchyOptions(HierarchyType.AllGenerations, 2, true, HierarchyExcludeOptions.None, false), node.Children.Concat(node.Children.SelectMany(c => c.Children))),
                "Expand All" => (new HierarchyOptions(HierarchyType.ExpandAll, true, HierarchyExcludeOptions.None, false), node.Descendants),
                _ => (new HierarchyOptions(HierarchyType.ExpandToLeafLevel, true, HierarchyExcludeOptions.None, false), node.Descendants.Where(d => !d.HasChildren)),
            };
            ILocationInfo location = row ? bench.Row(3) : bench.Column(2);
            // Baseline row or column count before Expand.
            int before = bench.Count(row);

            IWorksheetClient sheet = bench.Book.GetActiveWorksheetClient();
            var document = bench.Session.DocumentManager.GetDocument(bench.Book.GetDocumentId());
            new ReportHierarchyService(bench.Session.DocumentManager, bench.Book.LocationManager, bench.ApplicationClient.SettingsProvider).Expand(
                bench.Session.GetDataSession(bench.Book.Identity), default, Nothing<IRefreshRunner>(), bench.Book, document, sheet, document.GetSheet(sheet.GetSheetId()).GetDefinition<ReportSheetDefinition>(), new[] { location }, options, false, false, false);

            // Each named element adds exactly one row or column.
            Assert.Equal(expected.Count(), bench.Count(row) - before);
        }

        /// <summary>
        /// Refresh Current Selection on one row of a report writes the values of that row only.
        /// </summary>
        [Fact]
        public async Task RefreshingTheSelectedRowWritesOnlyItsCells()
        {
            var bench = new Bench();
            // Two children of one account go on rows 3 and 4.
            ReportElementNode parent = bench.Tree("Accounts").Children.First(n => n.Children.Count() >= 2);
            bench.Select("3:4");
            Assert.True(await bench.Actions.Apply(new[] { Item(parent.Children.First()), Item(parent.Children.Skip(1).First()) }));
            bench.Select("B:B");
            Assert.True(await bench.Actions.Apply(new[] { Item(bench.Tree("Custom Calendar").Children.First()), Item(bench.Tree("Scenarios").Children.First()) }));
            // Progress requests get a do-nothing client; every other call goes to the real
            // application client.
            var client = (ISpreadsheetApplicationClient)new Forwarder(typeof(ISpreadsheetApplicationClient), bench.ApplicationClient, call => call.MethodName == "GetProgressClient" ? Nothing<IProgressClient>() : null).GetTransparentProxy();
            var runner = new RefreshRunner(bench.Session, client, Nothing<IReportMessageClient>(), Nothing<IFeatureAvailabilityClient>(), AddInServices.Provider.GetService<ReportRefreshClientFactory>());

            // Only row 4 is selected for the refresh.
            bench.Select("4:4");
            await runner.RefreshSelectedRange(bench.Book);

            var sheet = (Excel.Worksheet)bench.Application.ActiveSheet;
            // B4 must hold a nonzero number, while B3, not selected, stays empty, which also shows
            // that Apply wrote no values.
            Assert.NotEqual(0d, Assert.IsType<double>(sheet.Range["B4"].Value2));
            Assert.Null(sheet.Range["B3"].Value2);
        }

        /// <summary>
        /// Turns a tree node into the item the pane's actions take, carrying the node's name and
        /// id.
        /// </summary>
        private static IdentityTreeItem Item(ReportElementNode node) => new IdentityTreeItem(node.Value.Name, 1, node.Value.Id);

        /// <summary>
        /// The add-in's pieces over a new workbook: the application client on the Excel stand-in,
        /// the elements pane's actions, logged in to the mock adapter.
        /// </summary>
        private sealed class Bench
        {
            public Bench()
            {
                // Logs in only if needed, since the session is shared by all tests.
                IServiceProvider provider = AddInServices.Provider;
                this.Session = provider.GetService<ApplicationSession>();
                Assert.True(this.Session.IsLoggedIn || this.Session.Initialize());
                // The element trees are read once, through a data session with a fresh random
                // identity.
                this.Elements = this.Session.GetDataSession(new StringIdentity(Guid.NewGuid().ToString())).GetElements();
                this.Application = new Excel.ApplicationClass();
                this.Application.Workbooks.Add();
                var settings = new ApplicationSettings(PersistedSettingsFactory.CreateUserXmlSettingsProvider());
                // The ribbon client is a do-nothing proxy.
                this.ApplicationClient = new ApplicationClient(this.Application, Nothing<ISpreadsheetRibbonClient>(), provider.GetService<ILocationManager>(), settings, provider.GetService<ConfigurationManagerSettingsProvider>(), new LocationProvider(this.Application));
                this.Book = this.ApplicationClient.GetActiveWorkbookClient();
                // The find/replace client and the set-values provider are do-nothing proxies.
                this.Actions = new ElementTreeActionsManager(provider.GetService<IDataAccessClient>(), this.ApplicationClient, this.Session.DocumentManager, this.ApplicationClient.LocationProvider, Nothing<IFindReplaceClient>(), Nothing<ISetValuesInfoProvider>());
            }

            public ApplicationSession Session { get; }

            public ReportElementResult Elements { get; }

            public Excel.ApplicationClass Application { get; }

            public ApplicationClient ApplicationClient { get; }

            public IWorkbookClient Book { get; }

            public ElementTreeActionsManager Actions { get; }

            /// <summary>
            /// Single throws unless exactly one top-level tree has the name.
            /// </summary>
            public ReportElementNode Tree(string name) => this.Elements.ElementTrees.Single(t => t.Value.Name == name);

            /// <summary>
            /// Selection goes through Excel, where the actions and the runner read the target rows
            /// or columns.
            /// </summary>
            public void Select(string range) => ((Excel.Worksheet)this.Application.ActiveSheet).Range[range].Select();

            /// <summary>
            /// The number of rows (or columns) of the active sheet in the report's location map.
            /// </summary>
            public int Count(bool rows) => this.Book.LocationManager.GetLocations(Enumerable.Range(1, 200).Select(i => rows ? this.Row(i) : this.Column(i))).Count();

            /// <summary>
            /// The sheet index 1 and the name Sheet1 are fixed, and the sheet id comes from the
            /// active sheet; the workbook's full name completes the location.
            /// </summary>
            public ILocationInfo Row(int row) => new RowLocationInfo(row, new SheetInfo(this.Book.GetActiveWorksheetClient().GetSheetId(), 1, "Sheet1"), this.Book.FullName);

            public ILocationInfo Column(int column) => new ColumnLocationInfo(column, new SheetInfo(this.Book.GetActiveWorksheetClient().GetSheetId(), 1, "Sheet1"), this.Book.FullName);
        }

        /// <summary>
        /// A client of the add-in's UI that does nothing and answers with default values.
        /// </summary>
        private static T Nothing<T>() => (T)new Forwarder(typeof(T), null).GetTransparentProxy();

        /// <summary>
        /// Hands each call on to a target (none: default answers), except the calls a test answers.
        /// </summary>
        private sealed class Forwarder : RealProxy
        {
            /// <summary>
            /// Receives every call the test does not answer; when null, unanswered calls get a
            /// default value.
            /// </summary>
            private readonly object target;

            /// <summary>
            /// answer is optional; without it, every call goes to the target.
            /// </summary>
            public Forwarder(Type type, object target, Func<IMethodCallMessage, object> answer = null)
                : base(type)
            {
                this.target = target;
                this.Answer = answer;
            }

            public Func<IMethodCallMessage, object> Answer { get; }

            /// <summary>
            /// The test's answer runs first; a null result means it did not answer, so void
            /// methods, and calls it answers with null, always fall through.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (System.Reflection.MethodInfo)call.MethodBase;
                object result = this.Answer?.Invoke(call);
                if (result == null)
                {
                    // With no target, a method returning Task gets a completed task, and a
                    // value-typed return gets its zero value (false, 0). Void or reference-typed
                    // returns, Task<T> included, get null.
                    result = this.target != null ? method.Invoke(this.target, call.Args)
                        : method.ReturnType == typeof(Task) ? Task.CompletedTask
                        : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
                }

                // The call's arguments are passed back unchanged as its out arguments.
                return new ReturnMessage(result, call.Args, call.ArgCount, call.LogicalCallContext, call);
            }
        }
    }
}
