/*
 * Gives each test a ready refresh setup: one log-in shared by all benches, a new Excel application
 * and workbook per bench, and helpers that apply elements and labels to Sheet1, refresh that
 * sheet, and ask the adapter for the values it should show. CreateAsync fills the properties that
 * every other member reads, so a bench is only usable once it has returned. Both apply helpers and
 * the label helper bind the document to DocumentInstance when it is set and to the session's
 * instance otherwise. RefreshAsync and GetValuesAsync then let a test compare what the refresh
 * wrote with what the adapter gives directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.DataAdapter;
using Microsoft.Extensions.DependencyInjection;
using Excel = Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Services.Bridge.Tests
{
    /// <summary>
    /// What the Reporting add-in has when it refreshes: a log-in to the mock adapter through the
    /// add-in's registrations, the Excel (stand-in) workbook with its application client, the
    /// document manager, and the refresh client factory as the add-in registers it.
    /// </summary>
    internal sealed class RefreshBench
    {
        /// <summary>
        /// One report date for every apply and label action, so all elements of a bench are applied
        /// as of the same date.
        /// </summary>
        private static readonly DateTime ReportDate = new DateTime(2015, 6, 30);

        /// <summary>
        /// Lazy runs LogIn only once, so every bench gets the same provider, instance and element
        /// result; if LogIn throws, Lazy keeps that exception and later benches fail with it too.
        /// </summary>
        private static readonly Lazy<(IServiceProvider, DataInstance, ReportElementResult)> Session = new Lazy<(IServiceProvider, DataInstance, ReportElementResult)>(LogIn);

        /// <summary>
        /// Private, so a bench can only come from CreateAsync, which sets the properties below.
        /// </summary>
        private RefreshBench()
        {
        }

        public IServiceProvider Services { get; private set; }

        public Excel.ApplicationClass Application { get; private set; }

        public IWorkbookClientAsync Book { get; private set; }

        public DocumentManager DocumentManager { get; private set; }

        public DataInstance Instance { get; private set; }

        public ReportElementResult Elements { get; private set; }

        /// <summary>
        /// Created once per bench and handed to the application client and to every action the
        /// bench runs.
        /// </summary>
        public IApplicationSettings Settings { get; } = new ApplicationSettings(PersistedSettingsFactory.CreateUserXmlSettingsProvider());

        /// <summary>
        /// Single throws unless exactly one element tree has this name.
        /// </summary>
        public ReportElementNode Tree(string name) => this.Elements.ElementTrees.Single(t => t.Value.Name == name);

        /// <summary>
        /// Does all its work synchronously and returns a finished task; each call starts its own
        /// Excel application.
        /// </summary>
        public static Task<RefreshBench> CreateAsync()
        {
            var (services, instance, elements) = Session.Value;
            var bench = new RefreshBench { Services = services, Instance = instance, Elements = elements };
            bench.Application = new Excel.ApplicationClass();
            // The added workbook becomes the active one, which is what GetActiveWorkbookClient
            // wraps on the next line.
            bench.Application.Workbooks.Add();
            var applicationClient = new ApplicationClient(bench.Application, null, null, bench.Settings, null, null);
            bench.Book = (IWorkbookClientAsync)applicationClient.GetActiveWorkbookClient();
            // Resolved from the shared provider rather than created per bench.
            bench.DocumentManager = bench.Services.GetService<DocumentManager>();
            return Task.FromResult(bench);
        }

        /// <summary>
        /// Logs in to the mock adapter once for all the tests, through a container built as the
        /// add-in's ConfigureGeneralServices builds it.
        /// </summary>
        private static (IServiceProvider, DataInstance, ReportElementResult) LogIn()
        {
            // Sends the user's settings files to a new temporary folder for this run; it must be
            // set before the configuration is initialized below.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "bridge-tests-" + Guid.NewGuid().ToString("N")));
            // Relative paths are then resolved against the test output folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Set before any document definition is read through the accessor.
            DocumentDefinitionAccessor.SetLoader(new DocumentDefinitionProvider());
            var settingsProvider = new ConfigurationManagerSettingsProvider();
            ClientInitialization.InitializeConfiguration(settingsProvider, "ElvaVio.OfficeConnect.Reporting.Services.Bridge.Tests", 1);

            // The add-in's own registrations come first; the explicit factory registrations that
            // follow build the data access and refresh clients from them.
            var services = new ServiceCollection();
            services.AddSingleton(settingsProvider);
            services.AddSharedClients();
            services.AddDocumentManagers();
            services.AddControllers();
            services.AddReportingClientServices();
            services.RegisterCommonServices();
            services.AddWindowsClients();
            services.AddSingleton<AuthenticationStatusProvider>();
            services.AddSingleton<IAuthenticationStatusProvider>(p => p.GetService<AuthenticationStatusProvider>());
            // Answers the user-and-password form only; the other two members throw
            // NotSupportedException, so the log-in must take that path.
            services.AddSingleton<ILoginViewClient>(new AnsweringLoginView());
            services.AddSingleton<IDataAccessProviderFactory>(p => new DataAccessProviderFactory(p.GetService<ICredentialProvider>(), p.GetService<IDataAdapterSettingsProviderFactory>(), p.GetService<IDataAdapterActionExecuter>(), p.GetService<IDataAdapterAccessor>(), p.GetService<IDataAccessCache>()));
            services.AddSingleton<IDataInstanceClient>(p => new CurrentDataInstanceClient(p.GetService<ICurrentInstanceProvider>()));
            services.AddSingleton<IDataAccessClient>(p => new DataAccessClient(p.GetService<IDataAccessProviderFactory>(), p.GetService<IDataInstanceClient>(), p.GetService<IGetConnectionInfoClient>()));
            services.AddSingleton(p => new ReportRefreshClientFactory(p.GetService<IDataAccessClient>(), p.GetService<ICredentialProvider>(), p.GetService<IGetConnectionInfoClient>(), p.GetService<IDataAdapterAccessor>(), p.GetService<IDataAdapterActionExecuter>(), p.GetService<IDocumentManager>()));
            var provider = services.BuildServiceProvider();

            var session = provider.GetService<ApplicationSession>();
            // Initialize gives false when the log-in fails; the exception thrown then is the one
            // Lazy keeps.
            if (!session.Initialize())
            {
                throw new InvalidOperationException("The log-in to the mock adapter failed.");
            }

            // The element trees come from a data session keyed by a fresh random identity.
            return (provider, session.CurrentInstance, session.GetDataSession(new StringIdentity(Guid.NewGuid().ToString())).GetElements());
        }

        /// <summary>
        /// Applies an element to a cell of the first sheet, as the Apply command does.
        /// </summary>
        public Task ApplyToRowsAsync(ReplacePromptResponse response, params (ReportElementNode Node, int Row)[] rows) =>
            this.ApplyAsync(response, rows.Select(r => (r.Node, (ILocationInfo)new RowLocationInfo(r.Row, new SheetInfo(Guid.Empty, 1, "Sheet1"), "Book1"))).ToArray());

        /// <summary>
        /// Columns always use ReplacePromptResponse.None, while the row helper takes the response,
        /// e.g. Append to add a second element to rows that are already filled.
        /// </summary>
        public Task ApplyToColumnsAsync(params (ReportElementNode Node, int Column)[] columns) =>
            this.ApplyAsync(ReplacePromptResponse.None, columns.Select(c => (c.Node, (ILocationInfo)new ColumnLocationInfo(c.Column, new SheetInfo(Guid.Empty, 1, "Sheet1"), "Book1"))).ToArray());

        /// <summary>
        /// The instance the document is bound to at its first apply; the session's own by default.
        /// </summary>
        public ReportInstanceInfo DocumentInstance { get; set; }

        /// <summary>
        /// Both helpers target Sheet1 (index 1, empty sheet id) in Book1.
        /// </summary>
        private async Task ApplyAsync(ReplacePromptResponse response, (ReportElementNode Node, ILocationInfo Location)[] targets)
        {
            // TotalLocationCount equals the number of targets: two rows give two entities, two
            // locations and a count of 2.
            var input = new ApplyActionInput { Instance = this.Instance, ReportDate = ReportDate, TotalLocationCount = targets.Length };
            foreach (var (node, location) in targets)
            {
                // Entities and locations are added in the same order, so the n-th element goes to
                // the n-th location.
                input.EntityIdentityInfoList.Add(new EntityIdentityInfo { Identity = (ReportElementIdentity)node.Value.Id, Name = node.Value.Name, IsSelectable = true });
                input.Locations.Add(location);
            }

            // Binds the document to DocumentInstance when set, otherwise to the session's
            // instance.
            var apply = new ApplyMultipleLocationAction(this.Book, this.DocumentManager, input, this.DocumentInstance ?? new ReportInstanceInfo(this.Instance), response, this.Settings);
            var result = await apply.ExecuteAsync();
            // Any end state other than Success throws, with the end state in the message.
            if (result.EndState != ActionEndState.Success)
            {
                throw new InvalidOperationException("Apply failed: " + result.EndState);
            }

            ((Excel.Worksheet)this.Application.ActiveWorkbook.Worksheets["Sheet1"]).Activate();
        }

        /// <summary>
        /// Sets a label on a column of the first sheet, as the Apply Label command does.
        /// </summary>
        public async Task ApplyLabelToColumnAsync(ReportLabel label, int column)
        {
            // Same fixed Sheet1 and Book1 as the element helpers.
            var location = new ColumnLocationInfo(column, new SheetInfo(Guid.Empty, 1, "Sheet1"), "Book1");
            // The worksheet client and the workbook name are awaited before the action is built.
            var action = new AddOrUpdateLabelAction(this.DocumentManager, this.Book, await this.Book.GetWorksheetClientAsync("Sheet1"), await this.Book.GetNameAsync(), ReportDate, this.DocumentInstance ?? new ReportInstanceInfo(this.Instance), label, new[] { location }, this.Settings);
            var result = await action.ExecuteAsync();
            if (result.EndState != ActionEndState.Success)
            {
                throw new InvalidOperationException("Apply label failed: " + result.EndState);
            }
        }

        public Task<Document> DocumentAsync() => this.DocumentManager.GetDocumentAsync(this.Book);

        /// <summary>
        /// The values the mock adapter gives for each row element crossed with each column
        /// element, with the default element (row and column are the indexes in the lists).
        /// </summary>
        public async Task<List<(int Row, int Column, decimal Value)>> GetValuesAsync(ReportElementNode[] rows, ReportElementNode[] columns, ReportElementNode defaultElement)
        {
            // Asks the adapter directly, not through the refresh client, so the values can be
            // compared with what the refresh wrote.
            var connectionInfo = await this.Services.GetService<IGetConnectionInfoClient>().GetConnectionInfoAsync();
            var adapter = this.Services.GetService<IDataAdapterAccessor>().GetAdapter(this.Instance.DataAdapterId, connectionInfo, false);
            var request = new ReportValueRequest();
            // Axis 0 holds one coordinate per row element and axis 1 one per column element; the
            // default element is added once for all of them.
            var rowAxis = request.AddAxis(0);
            foreach (var row in rows)
            {
                rowAxis.AddCoordinate(new[] { Id(row) });
            }

            var columnAxis = request.AddAxis(1);
            foreach (var column in columns)
            {
                columnAxis.AddCoordinate(new[] { Id(column) });
            }

            request.AddDefault(Id(defaultElement));
            // The instance's calendars are fetched first and passed along with the request.
            var values = await adapter.GetValuesAsync(this.Instance, request, await adapter.GetCalendarsAsync(this.Instance), CancellationToken.None);
            var result = new List<(int, int, decimal)>();
            // Two rows and two columns give four tuples: (0,0), (0,1), (1,0), (1,1).
            for (int r = 0; r < rows.Length; r++)
            {
                for (int c = 0; c < columns.Length; c++)
                {
                    // The lookup key is the row id, the column id and the default id, in that
                    // order.
                    result.Add((r, c, values.GetResult(new[] { Id(rows[r]), Id(columns[c]), Id(defaultElement) }).Value.Value));
                }
            }

            return result;
        }

        /// <summary>
        /// Refreshes the first sheet through the refresh client the add-in's factory builds.
        /// </summary>
        public async Task<List<IReportResult>> RefreshAsync()
        {
            // The document is read anew so that changes a test made after applying, such as
            // rounding, are part of the refresh.
            var document = await this.DocumentManager.GetDocumentAsync(this.Book);
            // The refresh scope holds only Sheet1's id.
            var sheetId = await (await this.Book.GetWorksheetClientAsync("Sheet1")).GetSheetIdAsync();
            // The client comes from the factory registered in LogIn, reporting progress to a
            // recorder.
            var client = await this.Services.GetService<ReportRefreshClientFactory>().CreateAsync(new ProgressRecorder());
            var results = new List<IReportResult>();
            var runtime = new WorkbookRuntimeInfo { Name = await this.Book.GetNameAsync() };
            // Results are kept in the order the stream yields them; the list stays empty when
            // nothing is yielded.
            await foreach (var result in client.Refresh(document, ReportScopeBuilder.CreateReportScope(new[] { sheetId }), this.Book.LocationManagerAsync, runtime, CancellationToken.None))
            {
                results.Add(result);
            }

            return results;
        }

        private static ReportElementIdentity Id(ReportElementNode node) => (ReportElementIdentity)node.Value.Id;

        /// <summary>
        /// Keeps only the text of the last single status; the list overload and Finish do nothing,
        /// and WaitForReady completes at once.
        /// </summary>
        private sealed class ProgressRecorder : IProgressClient
        {
            public string Status { get; private set; }

            public void Report(ProgressStatus value) => this.Status = value?.ToString();

            public void Report(IEnumerable<ProgressStatus> values)
            {
            }

            public void Finish()
            {
            }

            public Task WaitForReady() => Task.CompletedTask;
        }

        /// <summary>
        /// Plays the user at the log-in form for the shared session.
        /// </summary>
        private sealed class AnsweringLoginView : ILoginViewClient
        {
            public LoginResult GetCredential(UserLoginProvider provider, bool preventLoginChange) =>
                new LoginResult(new UserCredential("mock.user", "secret"));

            public LoginResult GetCredential(WebLoginProvider provider, IEnumerable<LoginProvider> loginProviders, IEnumerable<ConnectionInfo> connections, bool preventLoginChange, bool showTenantSelection) =>
                throw new NotSupportedException();

            public ConnectionInfo ManageConnections(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient) =>
                throw new NotSupportedException();
        }
    }
}
