/*
 * Loads the mock adapter through CompositionDataAdapterLoader and DataAdapterAccessor, logs in,
 * and checks its default instance, element trees, fiscal calendar and generated values. A value
 * request is built from axes of coordinates plus defaults, and each result is looked up by the
 * full set of identities that locate it, the default included. LoadAdapterAsync, GetTree and Id
 * are internal static so the other test classes can load and walk the adapter the same way.
 * NoSettingsProviderFactory gives the accessor a null settings provider.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Connection;
using Xunit;

namespace ElvaVio.Reporting.DataAdapter.Mock.Tests
{
    /// <summary>
    /// Loads the mock adapter the way the Reporting add-in does: by MEF from the DataAdapters
    /// folder, through <see cref="CompositionDataAdapterLoader"/> and <see cref="DataAdapterAccessor"/>.
    /// </summary>
    public class GeneratedDataMockAdapterTests
    {
        /// <summary>
        /// Used both as the adapter id asked of the accessor and as the id inside the connection.
        /// </summary>
        private const int MockAdapterId = 0;

        [Fact]
        public async Task TheLoadedMockAdapterAnswersWithItsInstanceElementsCalendarAndGeneratedValues()
        {
            var adapter = await LoadAdapterAsync();

            var instance = (await adapter.GetDataInstancesAsync()).GetDefaultInstance();
            Assert.Equal("North America", instance.Name);

            var elements = await adapter.RetrieveReportElementsAsync(instance, false, CancellationToken.None);
            // The first account with children, so the sum over its children below has something to
            // add.
            var account = GetTree(elements, "Accounts").Children.First(n => n.HasChildren);
            var year = GetTree(elements, "Custom Calendar").Children.First();
            // Single fails if no scenario or more than one is named Actual.
            var actual = GetTree(elements, "Scenarios").Children.Single(n => n.Value.Name == "Actual");
            Assert.Equal("2015", year.Value.Name);
            Assert.Equal(new[] { "Q1 2015", "Q2 2015", "Q3 2015", "Q4 2015" }, year.Children.Select(q => q.Value.Name));

            var calendars = await adapter.GetCalendarsAsync(instance);

            // Rows: the account and its children; columns: the year and its quarters; all for Actual.
            var request = new ReportValueRequest();
            var rows = request.AddAxis(0);
            // Rows are the account and then each child, one coordinate each; with the year and
            // four quarters as columns this asks for (1 + children) × 5 values.
            foreach (var node in new[] { account }.Concat(account.Children))
            {
                rows.AddCoordinate(new[] { Id(node) });
            }

            var columns = request.AddAxis(1);
            foreach (var node in new[] { year }.Concat(year.Children))
            {
                columns.AddCoordinate(new[] { Id(node) });
            }

            request.AddDefault(Id(actual));

            var values = await adapter.GetValuesAsync(instance, request, calendars, CancellationToken.None);

            // The key lists row, column and the default scenario, because the default becomes part
            // of every result's coordinate.
            decimal ValueOf(ReportElementNode row, ReportElementNode column)
            {
                var value = values.GetResult(new[] { Id(row), Id(column), Id(actual) });
                Assert.True(value.HasValue && value.Value.IsValid);
                return value.Value.Value;
            }

            var total = ValueOf(account, year);
            Assert.True(total > 0);
            // Decimal sums are exact, so the generated data must add up in both hierarchies with
            // no rounding: children to their account, quarters to their year.
            Assert.Equal(total, account.Children.Sum(child => ValueOf(child, year)));
            Assert.Equal(total, year.Children.Sum(quarter => ValueOf(account, quarter)));
        }

        [Fact]
        public async Task AValueWhoseCriteriaLackAScenarioIsInvalid()
        {
            var adapter = await LoadAdapterAsync();
            var instance = (await adapter.GetDataInstancesAsync()).GetDefaultInstance();
            var elements = await adapter.RetrieveReportElementsAsync(instance, false, CancellationToken.None);
            var account = Id(GetTree(elements, "Accounts").Children.First());
            var year = Id(GetTree(elements, "Custom Calendar").Children.First());

            var request = new ReportValueRequest();
            // No default is added, so the coordinate has no scenario at all.
            request.AddAxis(0).AddCoordinate(new[] { account, year });

            var values = await adapter.GetValuesAsync(instance, request, await adapter.GetCalendarsAsync(instance), CancellationToken.None);

            var value = values.GetResult(new[] { account, year });
            // A result still exists for the two-identity key; only its IsValid flag marks it
            // unusable.
            Assert.True(value.HasValue);
            Assert.False(value.Value.IsValid);
        }

        internal static async Task<DataAdapter> LoadAdapterAsync()
        {
            // The loader reads the DataAdapters folder of the working folder, which beside the
            // add-in is the add-in's own folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            var loader = new CompositionDataAdapterLoader();
            // Fails early if the DataAdapters folder holds no adapter with id 0.
            Assert.Contains(MockAdapterId, loader.GetAvailableAdapterIds());

            var accessor = new DataAdapterAccessor(new NoSettingsProviderFactory(), loader);
            var adapter = accessor.GetAdapter(MockAdapterId, new ConnectionInfo(new Uri("http://localhost/mock"), MockAdapterId), false);
            Assert.Equal(MockAdapterId, adapter.Id);

            // As after a login: the credential is handed to the adapter and validated.
            Assert.True(await adapter.ValidateCredentialAsync(new UserCredential("mock.user", "secret")));

            return adapter;
        }

        /// <summary>
        /// Single throws if no tree or several trees carry the name.
        /// </summary>
        internal static ReportElementNode GetTree(ReportElementResult elements, string name)
        {
            return elements.ElementTrees.Single(t => t.Value.Name == name);
        }

        internal static ReportElementIdentity Id(ReportElementNode node)
        {
            // The cast throws if the node's id is not a ReportElementIdentity.
            return (ReportElementIdentity)node.Value.Id;
        }

        /// <summary>
        /// The mock adapter reads no settings.
        /// </summary>
        internal sealed class NoSettingsProviderFactory : IDataAdapterSettingsProviderFactory
        {
            public ISettingsProvider CreateSettingsProvider(int identifier)
            {
                return null;
            }
        }
    }
}
