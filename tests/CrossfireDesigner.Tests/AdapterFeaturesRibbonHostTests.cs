using Xunit;

namespace CrossfireDesigner.Tests
{
    /// <summary>
    /// After log-in the ribbon shows the controls that the adapter's features gate, as the mock
    /// adapter declares them.
    /// </summary>
    public sealed class AdapterFeaturesRibbonHostTests
    {
        [Fact]
        public void AfterLogInToTheMockTheRibbonShowsItsLabelAndGroupControls()
        {
            using (var host = new HostProcess())
            {
                string output = host.Run(
                    "open reporting/report.xml", "autoclick OK", "press UserLoginButton", "click Accept", "fill \"User name\" analyst", "fill Password secret", "click OK",
                    "ribbon", "quit").Replace("\r", string.Empty);

                Assert.Contains("button LabelDefinitionBriterelToolbarButton \"Labels\"\n", output);
                Assert.Contains("button LabelSuppressionBriterelToolbarButton \"Label Suppression\"", output);
                Assert.DoesNotContain("\"Label Suppression\" hidden", output);
                Assert.DoesNotContain("\"Label Suppression\" disabled hidden", output);
                Assert.Contains("group ReportGroupsGroup \"Report Groups\"\n", output);

                // The mock writes no values and offers no cell action.
                Assert.Contains("group SetValuesGroup \"Set Values\" hidden\n", output);
                Assert.Contains("button CellExplorerButton \"Explore Cell\" hidden\n", output);
            }
        }
    }
}
