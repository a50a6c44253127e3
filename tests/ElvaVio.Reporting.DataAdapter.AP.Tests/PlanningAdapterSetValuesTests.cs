/*
 * Drives the adapter's write path against a running planning service. It first gets a ticket
 * through the service's HTML log-in page. It then resolves report elements by display name, asks
 * which cells of a one-cell grid may be written, writes a value and reads it back. A leaf level
 * accepts the write, while a level with levels below it refuses it with a reason and keeps its old
 * value. A grid with no column axis is declined through Success rather than by an exception. The
 * class fixture gives all tests in the class one service process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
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
    /// Set Values on the service adapter as the Reporting add-in drives it: the writable
    /// coordinates of a grid, then the write, for a user logged in on the service's log-in page.
    /// </summary>
    public class PlanningAdapterSetValuesTests : IClassFixture<PlanningServiceProcess>
    {
        private readonly PlanningServiceProcess service;

        public PlanningAdapterSetValuesTests(PlanningServiceProcess service)
        {
            this.service = service;
        }

        /// <summary>
        /// The value column is what the read returns after the write. Sales returns the 140000 just
        /// written, while the refused Total Company cell still shows March's 134000.
        /// </summary>
        [Theory]
        [InlineData("Sales", "Feb 2026", null, 140000)]
        [InlineData("Total Company", "Mar 2026", "The cell sums other cells (an account or a level with others below it, or more than a month) and cannot be edited.", 134000)]
        public async Task SetValuesWritesACellTheUserMayWriteAndRefusesOneHeMayNot(string level, string month, string reason, int value)
        {
            // The budget's Product Revenue holds 132000 in February and 134000 in March on Sales;
            // Total Company, a level with levels below it, sums them.
            PlanningAdapter adapter = await this.LogInAsync();
            DataInstance demo = (await adapter.GetDataInstancesAsync()).DataInstances.Single();
            ReportElementResult elements = await adapter.RetrieveReportElementsAsync(demo, false, CancellationToken.None);
            // Id takes the first node with that name across all element trees, in tree order.
            // First throws if no node has the name.
            ReportElementIdentity Id(string name) => (ReportElementIdentity)elements.ElementTrees.SelectMany(t => t.Descendants).First(n => n.Value.Name == name).Value.Id;
            // The coordinate lists account, level, version and month. It is the set that GetResult
            // and GetCoordinateMessages look up below.
            ReportElementIdentity[] cell = { Id("Product Revenue"), Id(level), Id("Budget 2026"), Id(month) };
            CalendarResult calendars = await adapter.GetCalendarsAsync(demo);

            // Level on axis 0, month on axis 1, and account and version as defaults give a grid of
            // exactly one cell: the coordinate above.
            var grid = new ReportRequest();
            grid.AddAxis(0).AddCoordinate(new[] { Id(level) });
            grid.AddAxis(1).AddCoordinate(new[] { Id(month) });
            grid.AddDefault(Id("Product Revenue"));
            grid.AddDefault(Id("Budget 2026"));
            // For the writable case, the later assertion accepts either no info at all or info
            // without a reason.
            CoordinateInfo lockInfo = adapter.GetWritableCoordinates(demo, grid, calendars, CancellationToken.None).GetResult(cell);
            // The write is sent in both cases, so the refusal is checked on the write itself as
            // well as on the writable-coordinate answer.
            SetValuesResult result = await adapter.SetValuesAsync(demo, new SetValuesRequest(new[] { new ValueCoordinate(cell, 140000m) }), calendars, CancellationToken.None);

            // The read uses the same axes and defaults as the grid, but as a ReportValueRequest.
            var read = new ReportValueRequest();
            read.AddAxis(0).AddCoordinate(new[] { Id(level) });
            read.AddAxis(1).AddCoordinate(new[] { Id(month) });
            read.AddDefault(Id("Product Revenue"));
            read.AddDefault(Id("Budget 2026"));
            ReportValueResult values = await adapter.GetValuesAsync(demo, read, calendars, CancellationToken.None);

            Assert.Equal(reason, lockInfo?.ReadOnlyReason);
            Assert.Equal(reason == null, result.Success);
            // On a refusal, the write reports the same reason text for the cell as the
            // writable-coordinate info does.
            Assert.Equal(reason, result.GetCoordinateMessages(cell).SingleOrDefault()?.Message);
            Assert.Equal(value, values.GetResult(cell)?.Value);
        }

        [Fact]
        public async Task AGridWithOnlyARowAxisIsRefusedForWritingWithoutAnError()
        {
            // Levels in the rows; account, version and month come from the defaults.
            PlanningAdapter adapter = await this.LogInAsync();
            DataInstance demo = (await adapter.GetDataInstancesAsync()).DataInstances.Single();
            ReportElementResult elements = await adapter.RetrieveReportElementsAsync(demo, false, CancellationToken.None);
            ReportElementIdentity Id(string name) => (ReportElementIdentity)elements.ElementTrees.SelectMany(t => t.Descendants).First(n => n.Value.Name == name).Value.Id;
            CalendarResult calendars = await adapter.GetCalendarsAsync(demo);

            var grid = new ReportRequest();
            grid.AddAxis(0).AddCoordinate(new[] { Id("Sales") });
            grid.AddDefault(Id("Product Revenue"));
            grid.AddDefault(Id("Budget 2026"));
            grid.AddDefault(Id("Feb 2026"));

            // The call returns normally; only its Success flag marks the grid as unwritable.
            Assert.False(adapter.GetWritableCoordinates(demo, grid, calendars, CancellationToken.None).Success);
        }

        /// <summary>
        /// Logs in on the service's log-in page, as the adapter's web log-in does, and gives the
        /// adapter the ticket it hands out.
        /// </summary>
        private async Task<PlanningAdapter> LogInAsync()
        {
            // Because "/app" has a leading slash, new Uri(base, "/app") replaces the whole path of
            // the API address. The form therefore goes to /app at the host root.
            string page;
            using (var client = new HttpClient())
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["login"] = "planner@example.test", ["password"] = "plan-2025" });
                page = await (await client.PostAsync(new Uri(this.service.ApiUrl, "/app"), form)).Content.ReadAsStringAsync();
            }

            // Caching is off, so element answers come from the service and not from a local cache.
            var settings = new Settings(new Dictionary<string, string>
            {
                ["PlanningApiBaseUrl"] = this.service.ApiUrl.AbsoluteUri,
                ["PlanningLoginUrl"] = "http://127.0.0.1:" + this.service.ApiUrl.Port + "/",
                ["ApiVersion"] = "v1",
                ["EnableCaching"] = "false",
            });
            var adapter = new PlanningAdapter { SettingsProvider = settings };
            adapter.Initialize(adapter.CreateConnectionInfo(new PlanningConnectionInfo(settings)), settings);
            // The regular expression takes the inner text of the div whose id is "ticket". The
            // credential pairs that ticket with the user name instead of a password.
            adapter.Credential = new PlanningTokenCredential(Regex.Match(page, "<div id=\"ticket\"[^>]*>([^<]+)</div>").Groups[1].Value, "planner@example.test");
            Assert.True(await adapter.ValidateCredentialAsync());
            return adapter;
        }

        /// <summary>
        /// Serves only the keys it was given; any other name gets the caller's default.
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
