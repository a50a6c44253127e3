using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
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
    public class ReportBuildingTests
    {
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
                Assert.True(await bench.Actions.CanApply(new[] { Item(account) }));
                Assert.True(await bench.Actions.Apply(new[] { Item(account) }));
            }
            else
            {
                await bench.Actions.ApplyImmediateDescendantsAsGroup(new[] { Item(account) });
            }

            bench.Select("B:B");
            Assert.True(await bench.Actions.Apply(new[] { Item(bench.Tree("Custom Calendar").Children.First()) }));

            Assert.True(bench.Book.GetActiveWorksheetClient().IsReportingSheet);
            Assert.True(bench.Book.LocationManager.ContainsLocation(new ILocationInfo[] { bench.Row(3), bench.Column(2) }));
        }

        private static IdentityTreeItem Item(ReportElementNode node) => new IdentityTreeItem(node.Value.Name, 1, node.Value.Id);

        /// <summary>
        /// The add-in's pieces over a new workbook: the application client on the Excel stand-in,
        /// the elements pane's actions, logged in to the mock adapter.
        /// </summary>
        private sealed class Bench
        {
            public Bench()
            {
                IServiceProvider provider = AddInServices.Provider;
                this.Session = provider.GetService<ApplicationSession>();
                Assert.True(this.Session.IsLoggedIn || this.Session.Initialize());
                this.Elements = this.Session.GetDataSession(new StringIdentity(Guid.NewGuid().ToString())).GetElements();
                this.Application = new Excel.ApplicationClass();
                this.Application.Workbooks.Add();
                var settings = new ApplicationSettings(PersistedSettingsFactory.CreateUserXmlSettingsProvider());
                this.ApplicationClient = new ApplicationClient(this.Application, Nothing<ISpreadsheetRibbonClient>(), provider.GetService<ILocationManager>(), settings, provider.GetService<ConfigurationManagerSettingsProvider>(), new LocationProvider(this.Application));
                this.Book = this.ApplicationClient.GetActiveWorkbookClient();
                this.Actions = new ElementTreeActionsManager(provider.GetService<IDataAccessClient>(), this.ApplicationClient, this.Session.DocumentManager, this.ApplicationClient.LocationProvider, Nothing<IFindReplaceClient>(), Nothing<ISetValuesInfoProvider>());
            }

            public ApplicationSession Session { get; }

            public ReportElementResult Elements { get; }

            public Excel.ApplicationClass Application { get; }

            public ApplicationClient ApplicationClient { get; }

            public IWorkbookClient Book { get; }

            public ElementTreeActionsManager Actions { get; }

            public ReportElementNode Tree(string name) => this.Elements.ElementTrees.Single(t => t.Value.Name == name);

            public void Select(string range) => ((Excel.Worksheet)this.Application.ActiveSheet).Range[range].Select();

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
            private readonly object target;

            public Forwarder(Type type, object target, Func<IMethodCallMessage, object> answer = null)
                : base(type)
            {
                this.target = target;
                this.Answer = answer;
            }

            public Func<IMethodCallMessage, object> Answer { get; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (System.Reflection.MethodInfo)call.MethodBase;
                object result = this.Answer?.Invoke(call);
                if (result == null)
                {
                    result = this.target != null ? method.Invoke(this.target, call.Args)
                        : method.ReturnType == typeof(Task) ? Task.CompletedTask
                        : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
                }

                return new ReturnMessage(result, call.Args, call.ArgCount, call.LogicalCallContext, call);
            }
        }
    }
}
