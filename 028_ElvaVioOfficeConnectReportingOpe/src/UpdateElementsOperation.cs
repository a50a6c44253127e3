/*
 * Reloads the element data from the server, guarded by the updating flag held in the status
 * provider. While the reload runs, the update-elements feature and its associated refresh features
 * are switched off through the availability client, then switched back on. IsEnabledAsync reports
 * the feature as disabled for as long as that flag is set.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System.Threading.Tasks;
using ElvaVio.Common;
using System.Collections.Generic;
using System;
using System.Linq;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// Implements an operation that manages updating elements in the data instance.
    /// </summary>
    public class UpdateElementsOperation : IFeatureEnablement
    {
        private readonly IDataAccessClient dataAccessClient;
        private readonly IUpdateElementsStatusProvider elementStatusProvider;
        private readonly IFeatureAvailabilityClient featureAvailablityClient;

        public string Identifier { get; } = SwitchableFeature.UpdateElements.ToFeatureKey();

        public UpdateElementsOperation(
            IDataAccessClient dataAccessClient,
            IUpdateElementsStatusProvider updateElementStatusProvider,
            IFeatureAvailabilityClient featureAvailabilityClient)
        {
            this.dataAccessClient = Throw.IfNull(dataAccessClient, nameof(dataAccessClient));
            this.elementStatusProvider = Throw.IfNull(updateElementStatusProvider, nameof(updateElementStatusProvider));
            this.featureAvailablityClient = featureAvailabilityClient;
        }

        /// <summary>
        /// Updates elements by querying the server for a new element file and reloading them.
        /// </summary>
        public async Task UpdateElementsAsync()
        {
            // A second call made during an update returns at once, without touching availability
            // or the flag.
            if (elementStatusProvider.IsUpdating)
            {
                return;
            }

            // The same identifier list is passed in the second position here and in the first
            // position in the finally block, so the two calls undo each other.
            this.featureAvailablityClient.UpdateAvailability(
                Array.Empty<string>(),
                new List<string>() { this.Identifier }.Concat(this.AssociatedFeatures));

            elementStatusProvider.SetElementUpdatingState(true);
            try
            {
                 // ConfigureAwait(false) means the finally block may run off the calling context.
                 var data = await dataAccessClient.CreateElementAccessAsync(ensureLatest: true).ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                // The flag is cleared and the features are enabled again even on failure.
                elementStatusProvider.SetElementUpdatingState(false);
                this.featureAvailablityClient.UpdateAvailability(
                    new List<string>() { this.Identifier }.Concat(this.AssociatedFeatures),
                    Array.Empty<string>());
            }
        }

        /// <inheritdoc />
        public IEnumerable<string> AssociatedFeatures => new[]
        {
            SwitchableFeature.Refresh.ToFeatureKey(),
            SwitchableFeature.RefreshBook.ToFeatureKey(),
        };

        /// <summary>
        /// Disabled exactly while the shared updating flag is set, including during another
        /// caller's update.
        /// </summary>
        public Task<bool> IsEnabledAsync()
        {
            return Task.FromResult(!elementStatusProvider.IsUpdating);
        }
    }
}
