/*
 * Builds report element trees from planning answers written as XML files into a temporary folder,
 * and checks how element identities compare. Each tree test writes one answer file named after its
 * request's UniqueName and registers an XmlDataSource on that folder with a fresh
 * PlanningDataProvider. It then asks a provider for the tree under no parent and flattens the
 * result with Describe. Dispose removes the folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;
using Xunit;

namespace ElvaVio.Reporting.DataAdapter.AP.Tests
{
    /// <summary>
    /// The adapter's element providers: the rules by which they build report element trees from the
    /// service's answers (here read from XML files, as the adapter's XML data source serves them).
    /// </summary>
    public sealed class ElementProviderTests : IDisposable
    {
        /// <summary>
        /// One factory for all tests; only the data source and the folder differ from test to test.
        /// </summary>
        private static readonly PlanningElementFactory Factory = new PlanningElementFactory(new PlanningElementTypeFactory());
        /// <summary>
        /// A GUID in the name gives each test class instance its own folder, so answer files from
        /// different tests never mix.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "planning-answers-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The identity tests never create the folder, so it may not exist at Dispose.
            if (Directory.Exists(this.folder))
            {
                Directory.Delete(this.folder, true);
            }
        }

        /// <summary>
        /// With isDefault set, that version is marked. Without it, the first PLANNING version is
        /// marked, even inside a folder or scenario. ACTUALS versions are skipped.
        /// </summary>
        [Theory]
        [InlineData("<version id=\"1\" name=\"Actuals\" type=\"ACTUALS\" /><version id=\"2\" name=\"Budget\" type=\"PLANNING\" /><version id=\"3\" name=\"Forecast\" type=\"PLANNING\" isDefault=\"true\" />", "Actuals|Budget|Forecast*")]
        [InlineData("<version id=\"1\" name=\"Actuals\" type=\"ACTUALS\" /><version id=\"9\" name=\"Plans\" type=\"VERSION_FOLDER\"><version id=\"2\" name=\"Budget\" type=\"PLANNING\" /></version><version id=\"3\" name=\"Forecast\" type=\"PLANNING\" />", "Actuals|Plans(Budget*)|Forecast")]
        [InlineData("<version id=\"1\" name=\"Actuals\" type=\"ACTUALS\" /><version id=\"4\" name=\"What if\" type=\"SCENARIO\"><version id=\"5\" name=\"Upside\" type=\"PLANNING\" /></version>", "Actuals|What if(Upside*)")]
        public async Task WithoutADefaultVersionTheFirstPlanIsTheDefault(string versions, string tree)
        {
            Directory.CreateDirectory(this.folder);
            // The response wrapper is the same in every case; only the version elements vary.
            File.WriteAllText(Path.Combine(this.folder, new VersionRequest().UniqueName + ".xml"), "<response success=\"true\"><output><versions>" + versions + "</versions></output></response>");
            var provider = new PlanningDataProvider();
            provider.RegisterDataSource(new XmlDataSource(this.folder));

            ReportElementNode root = await new VersionProvider(provider, Factory, 4).GetElementTree(null, CancellationToken.None);

            Assert.Equal(tree, Describe(root));
        }

        [Fact]
        public async Task AnAccountWhoseParentTheUserMayNotSeeStaysUnderAnUnselectableGroup()
        {
            // The service sends a parent the user may not see without its id.
            Directory.CreateDirectory(this.folder);
            // Revenue has a code but no id, so the user may not select it. Product Revenue has id
            // 4100.
            File.WriteAllText(Path.Combine(this.folder, new AccountRequest().UniqueName + ".xml"), "<response success=\"true\"><output><accounts><account code=\"Revenue\" name=\"Revenue\" isTopLevelHierarchy=\"true\"><account id=\"4100\" code=\"ProductRevenue\" name=\"Product Revenue\" /></account></accounts></output></response>");
            var provider = new PlanningDataProvider();
            provider.RegisterDataSource(new XmlDataSource(this.folder));

            ReportElementNode root = await new AccountProvider(provider, Factory, 1).GetElementTree(null, CancellationToken.None);

            Assert.Equal("Revenue(Product Revenue)", Describe(root));
            // Revenue becomes a group rather than an element, and a group that cannot be added to
            // a report.
            Assert.False(((ReportElementGroup)root.Children.Single().Value).CanAddToTheReport);
        }

        [Fact]
        public void ALevelAndAVersionWithTheSameIdAreTwoElements()
        {
            // Ids are unique only within a type: the level "2" is not the version "2".
            var level = new PlanningElementIdentity("2", PlanningElementType.LevelElementType);
            var version = new PlanningElementIdentity("2", PlanningElementType.VersionElementType);

            Assert.NotEqual<ReportElementIdentity>(level, version);
            // The third identity equals the first, so the set keeps two members.
            Assert.Equal(2, new HashSet<ReportElementIdentity> { level, version, new PlanningElementIdentity("2", PlanningElementType.LevelElementType) }.Count);
        }

        [Fact]
        public void AnIdentityReadBackFromItsXmlKeepsItsDeterministicIdentifier()
        {
            var account = new PlanningElementIdentity("4100", PlanningElementType.AccountElementType);

            // Round trip: ToXml and CreateIdentity must give back an equal identity with the same
            // deterministic identifier.
            var read = (ReportElementIdentity)new PlanningAdapter().CreateIdentity(account.ToXml());

            Assert.Equal(account, read);
            Assert.Equal(account.GetDeterministicUniqueIdentifier(), read.GetDeterministicUniqueIdentifier());
        }

        /// <summary>
        /// Writes siblings joined by "|" and children in parentheses after their parent, with the
        /// root itself left out. The second case gives "Actuals|Plans(Budget*)|Forecast".
        /// </summary>
        private static string Describe(ReportElementNode root)
        {
            return string.Join("|", root.Children.Select(Describe1));

            string Describe1(ReportElementNode node)
            {
                // A "*" is added only when the value is a ReportElement whose IsDefault is true.
                // Groups and other node values get no mark.
                string name = node.Value.Name + ((node.Value as ReportElement)?.IsDefault == true ? "*" : string.Empty);
                return node.HasChildren ? name + "(" + string.Join("|", node.Children.Select(Describe1)) + ")" : name;
            }
        }
    }
}
