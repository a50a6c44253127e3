namespace ElvaVio.OfficeConnect.Reporting.Operations
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Required features from the backend.
    /// </summary>
    public interface IFeatureEnablement
    {
        /// <summary>
        /// Required feature ID from the backend.
        /// </summary>
        string Identifier { get; }

        /// <summary>
        /// Checks whether this feature is available.
        /// </summary>
        Task<bool> IsEnabledAsync();

        /// <summary>
        /// Feature identifiers that are enabled/disabled when this feature is enabled/disabled.
        /// </summary>
        IEnumerable<string> AssociatedFeatures { get; }
    }

    /// <summary>
    /// Modifies features enablement on the client side.
    /// </summary>
    public interface IFeatureAvailabilityClient
    {
        /// <summary>
        /// Asynchronously updates required features on the client side.
        /// </summary>
        Task UpdateAvailabilityAsync(IEnumerable<IFeatureEnablement> featureEnablements);

        /// <summary>
        /// Synchronously updates required features on the client side.
        /// </summary>
        /// <param name="enabledFeatures">Features to enable on the client side.</param>
        /// <param name="disabledFeatures">Features to disable on the client side.</param>
        void UpdateAvailability(IEnumerable<string> enabledFeatures, IEnumerable<string> disabledFeatures);
    }
}
