using System.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;
using Xunit;

namespace ElvaVio.Reporting.DataAdapter.AP.Tests
{
    /// <summary>
    /// The features the Reporting add-in takes from the service adapter at log-in, which show or
    /// hide its ribbon controls.
    /// </summary>
    public class PlanningAdapterFeaturesTests
    {
        [Fact]
        public void TheAdapterDeclaresSetValuesAndExploreCellWhichItServes()
        {
            var adapter = new PlanningAdapter();
            ProductFeatures ribbonFeatures = ProductFeatures.SetValues | ProductFeatures.ReportActions
                | ProductFeatures.ReportLabels | ProductFeatures.LabelSuppression | ProductFeatures.ReportGroups;

            // Its write-back (Write) is what Set Values needs; Explore Cell runs its ExploreCell action.
            Assert.Equal(ribbonFeatures, adapter.SupportedFeatures & ribbonFeatures);
            Assert.Equal(new StringIdentity("ExploreCell"), adapter.GetSupportedCoordinateActions().Single().Identity);
        }
    }
}
