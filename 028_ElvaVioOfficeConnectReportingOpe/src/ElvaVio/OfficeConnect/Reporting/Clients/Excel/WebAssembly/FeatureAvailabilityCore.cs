using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Operations;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.WebAssembly
{
    /// <summary>
    /// Contains methods to help store and update the available features for OfficeConnect.
    /// </summary>
    public abstract class FeatureAvailabilityCore : IFeatureAvailabilityClient
    {
        /// <summary>
        /// Updates the list of available OfficeConnect features by adding or removing the feature's identifier based on whether or not the feature is enabled.
        /// </summary>
        /// <remarks>We could have added the identifier each time the feature is enabled, but this approach will naturally untag the identifier once the feature is disabled</remarks>
        public abstract void UpdateAvailability(IEnumerable<string> enabledFeatures, IEnumerable<string> disabledFeatures);
        public virtual async Task UpdateAvailabilityAsync(IEnumerable<IFeatureEnablement> featureEnablements)
        {
            Throw.IfNull(featureEnablements, nameof(featureEnablements));

            // Sets drop duplicate identifiers. A name can still land in both sets when one
            // enablement is enabled and another disabled and they share an associated feature.
            var disabledFeatures = new HashSet<string>();
            var enabledFeatures = new HashSet<string>();

            // Each check is awaited in turn, so enablements are queried one after another in input
            // order.
            foreach (var operationEnablement in featureEnablements)
            {
                // ConfigureAwait(false) lets the rest of the loop run without returning to the
                // captured context.
                if (await operationEnablement.IsEnabledAsync().ConfigureAwait(false))
                {
                    enabledFeatures.UnionWith(new[] { operationEnablement.Identifier }.Concat(operationEnablement.AssociatedFeatures));
                }
                else
                {
                    disabledFeatures.UnionWith(new[] { operationEnablement.Identifier }.Concat(operationEnablement.AssociatedFeatures));
                }
            }
            // Called once, after every enablement has been checked.
            UpdateAvailability(enabledFeatures, disabledFeatures);
        }
    }
}
