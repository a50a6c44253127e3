/*
 * Checks, against the mock adapter loaded by LoadAdapterAsync, five rules the add-in's data access
 * depends on: saved identities read back through the definition provider, adapter failures
 * reaching the caller as DataAdapterException, a filter overriding a default, navigation returning
 * the page of siblings that holds an element, and the accessor reusing a logged-in adapter only
 * for the same connection. Every test loads its own adapter and builds its own requests, so no
 * state passes between tests. GetTree and Id come from GeneratedDataMockAdapterTests through the
 * using static directive.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using Xunit;
using static ElvaVio.Reporting.DataAdapter.Mock.Tests.GeneratedDataMockAdapterTests;

namespace ElvaVio.Reporting.DataAdapter.Mock.Tests
{
    /// <summary>
    /// The rules the Reporting add-in's data access rests on, through the loaded mock adapter.
    /// </summary>
    public class DataAdapterRulesTests
    {
        [Fact]
        public async Task SavedIdentitiesAreReadBackThroughTheDefinitionProvider()
        {
            // A report keeps its instance with its property values, its elements and calendar as XML in the workbook; on opening it the
            // document model hands each element back to the adapter through the definition provider.
            var adapter = await LoadAdapterAsync();
            var instances = await adapter.GetDataInstancesAsync();
            var instance = instances.GetDefaultInstance();
            var elements = await adapter.RetrieveReportElementsAsync(instance, false, CancellationToken.None);
            var calendars = await adapter.GetCalendarsAsync(instance);
            // One identity of each kind a workbook keeps: the instance, the last value of the last
            // instance property, a leaf of Accounts, Dimensions and Custom Calendar, the last
            // scenario, and the only calendar.
            var saved = new Identity[]
            {
                instance.Id,
                instances.GetInstanceProperties(instance.Id).Last().Values.Last().Identity,
                Id(GetTree(elements, "Accounts").Descendants.First(n => !n.HasChildren)),
                Id(GetTree(elements, "Dimensions").Descendants.First(n => !n.HasChildren)),
                Id(GetTree(elements, "Scenarios").Children.Last()),
                Id(GetTree(elements, "Custom Calendar").Descendants.First(n => !n.HasChildren)),
                calendars.Calendars.Single().Id,
            };

            // The provider gets its own loader instance instead of the accessor that produced the
            // identities.
            var provider = new DataAdapterDefinitionProvider(new CompositionDataAdapterLoader());

            // Each identity is written with ToXml and rebuilt under the adapter's id; Assert.Equal
            // compares them by equality, not by reference.
            Assert.All(saved, identity => Assert.Equal(identity, provider.CreateIdentity(adapter.Id, identity.ToXml())));
        }

        /// <summary>
        /// A null inner type means only the message is checked, since the identity case expects no
        /// particular inner exception.
        /// </summary>
        [Theory]
        [InlineData("SetValues", "An unexpected exception happened while persisting values.", typeof(NotImplementedException))]
        [InlineData("CoordinateAction", "An unexpected exception occurred.", typeof(NotSupportedException))]
        [InlineData("CreateIdentity", "Could not create identity for the provided parameters.", null)]
        public async Task AFailureInsideTheAdapterReachesTheCallerAsADataAdapterException(string call, string message, Type innerType)
        {
            var adapter = await LoadAdapterAsync();
            var instance = (await adapter.GetDataInstancesAsync()).GetDefaultInstance();
            var elements = await adapter.RetrieveReportElementsAsync(instance, false, CancellationToken.None);
            var account = GetTree(elements, "Accounts").Children.First();

            Func<Task> run;
            switch (call)
            {
                case "SetValues":
                    // A write of 1 to the first account alone; the expected inner
                    // NotImplementedException fits the mock writing no values.
                    run = () => adapter.SetValuesAsync(instance, new SetValuesRequest(new[] { new ValueCoordinate(new[] { Id(account) }, 1m) }), null, CancellationToken.None);
                    break;
                case "CoordinateAction":
                    // The mock lists no supported coordinate actions, so asking for one on the
                    // first account is expected to fail with NotSupportedException inside.
                    run = () => adapter.GetCoordinateActionResult(new CoordinateActionRequest(instance.Id, new[] { (ReportElement)account.Value }), instance, CancellationToken.None);
                    break;
                default:
                    // An element the adapter knows by name, but without its id.
                    var provider = new DataAdapterDefinitionProvider(new CompositionDataAdapterLoader());
                    var xml = Id(account).ToXml();
                    xml.RemoveAttributes();
                    // CreateIdentity throws inside the lambda before Task.FromResult runs;
                    // ThrowsAnyAsync catches a throw from invoking the delegate as well as from
                    // awaiting its task.
                    run = () => Task.FromResult(provider.CreateIdentity(adapter.Id, xml));
                    break;
            }

            // ThrowsAnyAsync also accepts subclasses of DataAdapterException, where ThrowsAsync
            // would require the exact type.
            var exception = await Assert.ThrowsAnyAsync<DataAdapterException>(run);
            Assert.Equal(message, exception.Message);
            if (innerType != null)
            {
                Assert.IsType(innerType, exception.InnerException);
            }
        }

        [Fact]
        public async Task AFilterReplacesTheDefaultOfItsElementType()
        {
            var adapter = await LoadAdapterAsync();
            var instance = (await adapter.GetDataInstancesAsync()).GetDefaultInstance();
            var elements = await adapter.RetrieveReportElementsAsync(instance, false, CancellationToken.None);
            var calendars = await adapter.GetCalendarsAsync(instance);
            var account = Id(GetTree(elements, "Accounts").Children.First());
            var year = Id(GetTree(elements, "Custom Calendar").Children.First());
            var scenarios = GetTree(elements, "Scenarios").Children.Select(Id).ToArray();

            // Asks for one cell, first account by 2015, with the scenario given as a default and
            // optionally overridden by a filter.
            async Task<decimal> ValueAsync(ReportElementIdentity scenarioDefault, ReportElementIdentity scenarioFilter)
            {
                var request = new ReportValueRequest();
                request.AddAxis(0).AddCoordinate(new[] { account, year });
                request.AddDefault(scenarioDefault);
                if (scenarioFilter != null)
                {
                    request.AddFilter(scenarioFilter);
                }

                var values = await adapter.GetValuesAsync(instance, request, calendars, CancellationToken.None);
                // The result key carries the filter when there is one, otherwise the default, so
                // it names the scenario the adapter must have used.
                var value = values.GetResult(new[] { account, year, scenarioFilter ?? scenarioDefault });
                Assert.True(value.HasValue && value.Value.IsValid);
                return value.Value.Value;
            }

            var actual = await ValueAsync(scenarios[0], null);
            var budget = await ValueAsync(scenarios[1], null);
            // The two scenarios must differ, or the next check could not tell which one the
            // adapter took.
            Assert.NotEqual(actual, budget);
            // With scenarios[0] as default and scenarios[1] as filter, the value must be that of
            // scenarios[1].
            Assert.Equal(budget, await ValueAsync(scenarios[0], scenarios[1]));
        }

        [Fact]
        public async Task NavigatingToAnElementGivesThePageOfItsSiblingsThatHoldsIt()
        {
            var adapter = await LoadAdapterAsync();
            var instance = (await adapter.GetDataInstancesAsync()).GetDefaultInstance();
            var elements = await adapter.RetrieveReportElementsAsync(instance, false, CancellationToken.None);
            var accounts = GetTree(elements, "Accounts");
            var children = accounts.Children.ToArray();

            // In pages of two, the fourth account is on the second page, after the third.
            var result = await new ReportElementAccess(elements).NavigateToElement(accounts.Value.Id, children[3].Value.Id, 2);

            // Sequences are compared in order, so the page must also keep the siblings' order.
            Assert.Equal(children.Skip(2).Take(2).Select(n => n.Value.Id), result.Element.Children.Select(n => n.Value.Id));
        }

        [Fact]
        public async Task TheAccessorKeepsALoggedInAdapterWhileTheConnectionStaysTheSame()
        {
            // As in LoadAdapterAsync, the loader looks for the DataAdapters folder under the
            // working folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var accessor = new DataAdapterAccessor(new NoSettingsProviderFactory(), new CompositionDataAdapterLoader());
            var connection = new ConnectionInfo(new Uri("http://localhost/mock"), 0);

            var adapter = accessor.GetAdapter(0, connection, false);
            Assert.True(await adapter.ValidateCredentialAsync(new UserCredential("mock.user", "secret")));

            // Each action asks the accessor again with the chosen connection; the credential must still be there.
            var again = accessor.GetAdapter(0, connection, false);
            // The same instance comes back, and the credential validated on it still counts, so it
            // asks for none.
            Assert.Same(adapter, again);
            Assert.False(again.RequiresCredentials());

            // Another URI yields a new adapter that needs its own login, so reuse depends on the
            // connection and not only on the adapter id.
            var other = accessor.GetAdapter(0, new ConnectionInfo(new Uri("http://localhost/other"), 0), false);
            Assert.NotSame(adapter, other);
            Assert.True(other.RequiresCredentials());
        }
    }
}
