using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    /// <summary>
    /// An <see cref="IFeatureEnablement"/> implementation to control enablement of a coordinate action.
    /// </summary>
    public class CoordinateActionFeature : IFeatureEnablement
    {
        private readonly ICoordinateActionClientFactory coordinateActionClientFactory;
        private readonly CoordinateAction coordinateAction;

        /// <summary>
        /// Constructor used for <see cref="CoordinateActionFeature"/>.
        /// </summary>
        /// <param name="coordinateAction">The coordinate action to evaluate.</param>
        /// <param name="coordinateActionClientFactory">The factory to use create clients that can evaluate when the actio is valid.</param>
        public CoordinateActionFeature(CoordinateAction coordinateAction, ICoordinateActionClientFactory coordinateActionClientFactory)
        {
            // Only the factory is checked for null; Identifier and IsEnabledAsync both read the
            // stored action.
            this.coordinateActionClientFactory = Throw.IfNull(coordinateActionClientFactory, nameof(coordinateActionClientFactory));
            this.coordinateAction = coordinateAction;
        }

        /// <summary>
        /// Gets the <see cref="CoordinateAction.Identity"/> of the provided <see cref="CoordinateAction"/>.
        /// </summary>
        public string Identifier => coordinateAction.Identity.ToString();

        /// <summary>
        /// Gets associated features, which will default to an empty array.
        /// </summary>
        public IEnumerable<string> AssociatedFeatures => Array.Empty<string>();

        /// <summary>
        /// Checks if the coordinate action can execute.
        /// </summary>
        /// <returns>Task where the result is true if action can execute, false otherwise.</returns>
        public Task<bool> IsEnabledAsync()
        {
            // A new client is created for each check, so no evaluation state carries over between
            // calls.
            return coordinateActionClientFactory.Create(coordinateAction).CanExecute();
        }
    }
}
