/*
 * Builds two reporting sheets in one workbook, each with one group of the immediate descendants of
 * the same account element, then calls the application view model's UpdateReportGroups for the
 * first sheet only and compares each group's LastUpdatedDate with the value read before. The view
 * model is built around the bench's workbook, location manager and sessions; most of its other
 * dependencies come from Nothing, and DocumentsOnlySession hands it the bench's documents and data
 * sessions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using IGetElementsService = ElvaVio.OfficeConnect.Reporting.Operations.IGetElementsService;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels.Tests
{
    public partial class ReportBuildingTests
    {
        /// <summary>
        /// Update Report Groups on the chosen sheets of a workbook updates the groups of those sheets
        /// only: the group on the sheet left out is not touched. (The stand-in's used range reaches the
        /// last column, so the update reports a sheet it could not grow; its message is answered.)
        /// </summary>
        [Fact]
        public async Task UpdatingTheGroupsOfChosenSheetsLeavesTheOtherSheetsGroupsAlone()
        {
            var bench = new Bench();
            // Takes the first Accounts child with two or more children, so its immediate
            // descendants give a group; First throws if no child qualifies.
            ReportElementNode account = bench.Tree("Accounts").Children.First(n => n.Children.Count() >= 2);
            bench.Select("3:3");
            await bench.Actions.ApplyImmediateDescendantsAsGroup(new[] { Item(account) });
            ((Excel.Worksheet)bench.Application.ActiveWorkbook.Worksheets.Add()).Activate();
            bench.Select("3:3");
            // The second apply runs with the newly added sheet active, so each reporting sheet
            // ends with one group, which Group below requires because it calls Single.
            await bench.Actions.ApplyImmediateDescendantsAsGroup(new[] { Item(account) });
            var document = bench.Session.DocumentManager.GetDocument(bench.Book.GetDocumentId());
            // Only reporting sheets are kept, in WorksheetClients order; the asserts index 0 and
            // 1, so both sheets must count as reporting sheets.
            IWorksheetClient[] sheets = bench.Book.WorksheetClients.Where(s => s.IsReportingSheet).ToArray();
            ReportGroup Group(IWorksheetClient sheet) => document.GetSheet(sheet.GetSheetId()).GetDefinition<ReportSheetDefinition>().Groups.Single();
            DateTime[] before = sheets.Select(s => Group(s).LastUpdatedDate).ToArray();
            // For a call named ExecuteWithoutFormatting the lambda runs the call's last argument
            // as an Action, so work passed to the highlight view model still takes place; any
            // other call does nothing and returns null.
            var highlight = (IReportHighlightViewModel)new Forwarder(typeof(IReportHighlightViewModel), null, call => { (call.MethodName == "ExecuteWithoutFormatting" ? (Action)call.Args.Last() : () => { })(); return null; }).GetTransparentProxy();
            // The application client is built the same way over bench.ApplicationClient, with
            // get_DialogClient answered by Nothing<IDialogClient>() and null returned for other
            // calls.
            var viewModel = new ApplicationViewModel(
                new DocumentsOnlySession(bench.Session),
                new RibbonViewModel(Nothing<ILogOnViewModel>(), Nothing<IGetElementsService>(), Nothing<IDataAccessClient>(), Nothing<IDataAdapterDefinitionProvider>(), Nothing<ISharedSettingsClient>()),
                (ISpreadsheetApplicationClient)new Forwarder(typeof(ISpreadsheetApplicationClient), bench.ApplicationClient, c => c.MethodName == "get_DialogClient" ? Nothing<IDialogClient>() : null).GetTransparentProxy(),
                Nothing<ITaskPaneContainerClient<TaskPaneViewModel>>(),
                Nothing<IReportMessageClient>(),
                Nothing<ILogOnViewModel>(),
                Nothing<IFindReplaceClient>(),
                Nothing<IManageGroupsClient>(),
                highlight,
                new DataAdapterManager(Nothing<IDataAdapterClient>(), Nothing<IDataAdapterDefinitionProvider>(), Nothing<ISharedSessionService>(), Nothing<IDataAdapterAccessor>(), Nothing<IDataAdapterActionExecuter>()),
                Nothing<ICellReferenceInfoDataSource>(),
                Nothing<IRefreshRunner>(),
                bench.Book.LocationManager,
                Nothing<IWorkbookStatusClient>(),
                Nothing<IApplicationDataStorage>(),
                AddInServices.Provider.GetService<IDataAccessClient>(),
                Nothing<ICoordinateActionClientFactory>());

            // The 20 ms pause lets the clock move on, so a date stamped by the update can differ
            // from the ones kept in before.
            await Task.Delay(20);
            viewModel.UpdateReportGroups(bench.Book, new[] { sheets[0] });

            Assert.NotEqual(before[0], Group(sheets[0]).LastUpdatedDate);
            Assert.Equal(before[1], Group(sheets[1]).LastUpdatedDate);
        }

        /// <summary>
        /// Hands on the add-in's documents and data sessions but is never logged in, so the view model
        /// made for one test hears no later log-in or log-out of the shared session.
        /// </summary>
        private sealed class DocumentsOnlySession : ApplicationSession
        {
            private readonly ApplicationSession session;

            /// <summary>
            /// The base gets Nothing&lt;IInstanceDataService&gt;(); documents and data sessions
            /// come from the wrapped session through the two overrides below instead.
            /// </summary>
            public DocumentsOnlySession(ApplicationSession session)
                : base(Nothing<IInstanceDataService>())
            {
                this.session = session;
            }

            public override DocumentManager DocumentManager => this.session.DocumentManager;

            public override DataSession GetDataSession(Identity identity) => this.session.GetDataSession(identity);
        }
    }
}
