/*
 * Checks the adapter's read path against the planning service. It covers password log-in, the
 * single data instance and its element trees, value grids named by element, and periods combined
 * in one coordinate. It also covers the zero-result switch, the element cache across two adapters,
 * cell-explorer addresses and a wrong password. Each test builds a fresh adapter through
 * CreateAdapter. GetValuesAsync fixes the version and level defaults, so a test names only its
 * rows and columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.Planning;
using ElvaVio.Planning.Common;
using Xunit;

namespace ElvaVio.Reporting.DataAdapter.AP.Tests
{
    /// <summary>
    /// The service adapter as the Reporting add-in drives it: log-in, the instances Office Connect
    /// may use, the report elements of an instance and the values of a report, all from the
    /// planning service.
    /// </summary>
    public class PlanningAdapterTests : IClassFixture<PlanningServiceProcess>
    {
        private readonly PlanningServiceProcess service;

        public PlanningAdapterTests(PlanningServiceProcess service)
        {
            this.service = service;
        }

        [Fact]
        public async Task TheAdapterLogsInListsTheOfficeConnectInstancesAndReadsTheirElements()
        {
            // The credential here is a user name with a password, not a ticket.
            PlanningAdapter adapter = this.CreateAdapter("plan-2025");

            Assert.True(await adapter.ValidateCredentialAsync());
            DataInstanceResult instances = await adapter.GetDataInstancesAsync();
            // Assert.Single fails if the service lists more than one instance.
            DataInstance demo = Assert.Single(instances.DataInstances);
            ReportElementResult elements = await adapter.RetrieveReportElementsAsync(demo, false, CancellationToken.None);

            Assert.Equal("Demo Manufacturing", demo.Name);
            // The cast reaches the currency, which only PlanningInstance carries.
            Assert.Equal("USD", ((PlanningInstance)demo).DefaultCurrencyCode);
            Assert.Equal(
                new[] { "Accounts", "Time", "Levels", "Versions", "Currencies", "Attributes", "Dimensions" },
                elements.ElementTrees.Select(t => t.Value.Name));
            Assert.Equal(new[] { "Revenue", "Operating Expenses", "Assumptions" }, Tree(elements, "Accounts").Children.Select(n => n.Value.Name));
            // Budget and forecast sit under the second child of the Versions tree.
            Assert.Equal(new[] { "Budget 2026", "Forecast 2026" }, Tree(elements, "Versions").Children.ElementAt(1).Children.Select(n => n.Value.Name));
            Assert.Equal(new[] { "Region", "Product Line" }, Tree(elements, "Dimensions").Children.Select(n => n.Value.Name));
        }

        [Fact]
        public async Task TheAdapterReadsTheValuesOfAReportGridFromTheService()
        {
            // Rows: revenue and its accounts; columns: the year 2026, its first quarter and month;
            // for the budget of the whole company (the levels below it hold the values).
            string[] rows = { "Revenue", "Product Revenue", "Service Revenue" };
            string[] columns = { "FY 2026", "Q1 FY 2026", "Jan 2026" };

            Func<string, string, decimal?> values = await this.GetValuesAsync(rows, columns, false);

            // Each string holds a row's year, first-quarter and January values. Product Revenue's
            // first quarter is 130000 + 132000 + 134000 = 396000. Revenue is 396000 + 45000 =
            // 441000, and its January is 130000 + 45000 = 175000. The year equals the first
            // quarter, so no later month of the year holds a budget value here.
            Assert.Equal(
                new[] { "441000 441000 175000", "396000 396000 130000", "45000 45000 45000" },
                rows.Select(row => string.Join(" ", columns.Select(column => values(row, column)))));
        }

        /// <summary>
        /// January plus February gives 130000 + 132000 = 262000. Year to date from March and
        /// quarter to date of the first quarter both give 396000, the sum of January to March. The
        /// month's beginning balance for February is January's 130000. The quarter's beginning
        /// balance for May is March's 134000.
        /// </summary>
        [Theory]
        [InlineData("Jan 2026+Feb 2026", 262000)]
        [InlineData("Mar 2026+year to Date", 396000)]
        [InlineData("Q1 FY 2026+quarter to Date", 396000)]
        [InlineData("Feb 2026+Beginning Balance (month)", 130000)]
        [InlineData("May 2026+Beginning Balance (quarter)", 134000)]
        public async Task SeveralPeriodsAddUpAndAContextTurnsAPeriodIntoItsPeriodToDateOrThePriorBalance(string column, int value)
        {
            // Ids splits on "+", so one column coordinate holds two elements.
            Func<string, string, decimal?> values = await this.GetValuesAsync(new[] { "Product Revenue" }, new[] { column }, false);

            Assert.Equal(value, values("Product Revenue", column));
        }

        [Theory]
        [InlineData(false, null)]
        [InlineData(true, 0)]
        public async Task ARowWithoutValuesIsLeftOutUnlessZeroResultsAreAskedFor(bool includeZeroResults, int? value)
        {
            // Rent holds actuals only, nothing in the budget.
            Func<string, string, decimal?> values = await this.GetValuesAsync(new[] { "Product Revenue", "Rent" }, new[] { "FY 2026" }, includeZeroResults);

            Assert.Equal(396000, values("Product Revenue", "FY 2026"));
            // Without zero results, Rent has no cell and GetResult gives null. With them, the cell
            // is reported as 0.
            Assert.Equal(value, values("Rent", "FY 2026"));
        }

        [Fact]
        public async Task ANewSessionFirstReportsTheLastSessionsElementsFromTheCacheThenTheServices()
        {
            // The cache lies in the user's local application data, which Mono finds through XDG_DATA_HOME.
            string data = Path.Combine(Path.GetTempPath(), "planning-data-" + Guid.NewGuid().ToString("N"));
            string previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            try
            {
                // Clear before each adapter means only the second adapter's reports are left for
                // the assertion.
                var reported = new List<(bool Definitive, string Trees)>();
                // Both adapters have caching on and run one after the other. The first one writes
                // the elements into the cache, and the second finds them there.
                foreach (PlanningAdapter adapter in new[] { this.CreateAdapter("plan-2025", caching: true), this.CreateAdapter("plan-2025", caching: true) })
                {
                    reported.Clear();
                    // Each report is recorded as whether it is definitive, plus each tree's name
                    // with its descendant count.
                    adapter.ElementResultCompleted += (sender, e) => reported.Add((e.IsDefinitiveResult, string.Join(",", e.NewResult.ElementTrees.Select(t => t.Value.Name + ":" + t.Descendants.Count()))));
                    await adapter.ValidateCredentialAsync();
                    await adapter.RetrieveReportElementsAsync((await adapter.GetDataInstancesAsync()).DataInstances.Single(), false, CancellationToken.None);
                }

                string trees = "Accounts:9,Time:40,Levels:5,Versions:4,Currencies:2,Attributes:2,Dimensions:8";
                // The second adapter first reports a non-definitive result from the cache, then
                // the definitive one from the service, with the same trees both times.
                Assert.Equal(new[] { (false, trees), (true, trees) }, reported);
            }
            finally
            {
                // Setting the earlier value back removes the variable if it was unset before. The
                // folder is deleted together with its contents.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
                if (Directory.Exists(data))
                {
                    Directory.Delete(data, true);
                }
            }
        }

        /// <summary>
        /// With account, level, version and month, the service returns a cell-explorer address.
        /// Without a month, there is no address, and the result fails with one message.
        /// </summary>
        [Theory]
        [InlineData("Product Revenue|Sales|Budget 2026|Jan 2026", "/app/cell-explorer?instance=DEMO&account=4100&level=2&version=2&time=202601&rollup=0")]
        [InlineData("Product Revenue|Sales|Budget 2026", null)]
        public async Task ExploringACellAsksTheServiceForTheAddressOfItsAccountLevelVersionAndTime(string cell, string address)
        {
            PlanningAdapter adapter = this.CreateAdapter("plan-2025");
            await adapter.ValidateCredentialAsync();
            DataInstance demo = (await adapter.GetDataInstancesAsync()).DataInstances.Single();
            ReportElementResult elements = await adapter.RetrieveReportElementsAsync(demo, false, CancellationToken.None);
            // Each "|"-separated name becomes the first element with that name across all trees.
            IEnumerable<ReportElement> coordinate = cell.Split('|').Select(name => (ReportElement)elements.ElementTrees.SelectMany(t => t.Descendants).First(n => n.Value.Name == name).Value);

            var result = (CoordinateActionResult<Uri>)await adapter.GetCoordinateActionResult(
                new CoordinateActionRequest(adapter.GetSupportedCoordinateActions().Single().Identity, coordinate), demo, CancellationToken.None);

            Assert.Equal(address != null, result.Success);
            // The address ends with the ticket the service issues for the adapter's log-in and password.
            Assert.Equal(address, result.Value?.PathAndQuery.Split(new[] { "&ticket=" }, StringSplitOptions.None)[0]);
            Assert.Equal(address != null ? 0 : 1, result.Messages.Count());
        }

        [Fact]
        public async Task AWrongPasswordFailsTheLogInAsAnAuthenticationError()
        {
            PlanningAdapter adapter = this.CreateAdapter("wrong");

            // A wrong password throws AuthenticationException instead of returning false.
            await Assert.ThrowsAsync<AuthenticationException>(() => adapter.ValidateCredentialAsync());
        }

        /// <summary>
        /// Asks the adapter for the values of a grid (a coordinate joins names with "+") for the
        /// budget of the whole company, and reads them back by row and column.
        /// </summary>
        private async Task<Func<string, string, decimal?>> GetValuesAsync(string[] rows, string[] columns, bool includeZeroResults)
        {
            // Every call logs in again with a new adapter and loads the elements again.
            PlanningAdapter adapter = this.CreateAdapter("plan-2025");
            await adapter.ValidateCredentialAsync();
            DataInstance demo = (await adapter.GetDataInstancesAsync()).DataInstances.Single();
            ReportElementResult elements = await adapter.RetrieveReportElementsAsync(demo, false, CancellationToken.None);
            IEnumerable<ReportElementIdentity> Ids(string names) => names.Split('+').Select(name => (ReportElementIdentity)elements.ElementTrees.SelectMany(t => t.Descendants).First(n => n.Value.Name == name).Value.Id);

            // IncludeZeroResults decides whether cells without values are returned at all.
            var request = new ReportValueRequest { IncludeZeroResults = includeZeroResults };
            ReportAxis rowAxis = request.AddAxis(0);
            foreach (string row in rows)
            {
                rowAxis.AddCoordinate(Ids(row));
            }

            ReportAxis columnAxis = request.AddAxis(1);
            foreach (string column in columns)
            {
                columnAxis.AddCoordinate(Ids(column));
            }

            // Single makes sure each default name matches exactly one element. The defaults apply
            // to every cell of the grid.
            request.AddDefault(Ids("Budget 2026").Single());
            request.AddDefault(Ids("Total Company").Single());
            ReportValueResult result = await adapter.GetValuesAsync(demo, request, await adapter.GetCalendarsAsync(demo), CancellationToken.None);
            // The lookup joins row ids, column ids, version and level, in the same order as the
            // request's axes and defaults. It gives null when the service returned no cell for
            // that coordinate.
            return (row, column) => result.GetResult(Ids(row).Concat(Ids(column)).Concat(Ids("Budget 2026+Total Company")))?.Value;
        }

        private static ReportElementNode Tree(ReportElementResult elements, string name) => elements.ElementTrees.Single(t => t.Value.Name == name);

        /// <summary>
        /// The caching flag only sets EnableCaching; every other setting is the same for each
        /// adapter.
        /// </summary>
        private PlanningAdapter CreateAdapter(string password, bool caching = false)
        {
            var settings = new Settings(new Dictionary<string, string>
            {
                ["PlanningApiBaseUrl"] = this.service.ApiUrl.AbsoluteUri,
                ["PlanningLoginUrl"] = "http://127.0.0.1:" + this.service.ApiUrl.Port + "/",
                ["ApiVersion"] = "v1",
                ["EnableCaching"] = caching ? "true" : "false",
            });
            var adapter = new PlanningAdapter { SettingsProvider = settings };
            adapter.Initialize(adapter.CreateConnectionInfo(new PlanningConnectionInfo(settings)), settings);
            adapter.Credential = new UserCredential("planner@example.test", password);
            return adapter;
        }

        /// <summary>
        /// Serves only the given keys; any other name falls back to the caller's default.
        /// </summary>
        private sealed class Settings : SettingsProvider
        {
            private readonly Dictionary<string, string> values;

            public Settings(Dictionary<string, string> values)
            {
                this.values = values;
            }

            protected override object GetValueInternal(string valueName, object defaultValue)
            {
                return this.values.TryGetValue(valueName, out string value) ? value : defaultValue;
            }
        }
    }
}
