using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// The factory that tracks versions vs. computes
    /// </summary>
    public interface IPlanningDataProviderFactory
    {
        /// <summary>
        /// Creates the versioned provider based on the ICredential provided. This is meant to be a drop-in replacement for the existing CreateProvider call.
        /// </summary>
        /// <param name="credential">The service account user's credentials.</param>
        /// <param name="requestCustomization">The type of request being made.</param>
        /// <param name="cacheResponse">If true, cache the response to the versioned provider (e.g., true for the instance request and element extractor types)</param>
        /// <param name="useVersionedProvider">If false, uses a provider that evaluates every time, ignoring cache and version changes</param>
        /// <returns>IPlanningDataProvider</returns>
        IPlanningDataProvider Create(ICredential credential, IRequestCustomization requestCustomization, bool cacheResponse, bool useVersionedProvider, InstanceInfo instanceInfo);
        /// <summary>
        /// Creates the versioned provider based on the ICredential provided. This is meant to be a drop-in replacement for the existing CreateProvider call.
        /// </summary>
        /// <param name="credential">The service account user's credentials.</param>
        /// <param name="requestCustomization">The type of request being made.</param>
        /// <param name="useVersionedProvider">If false, uses a provider that evaluates every time, ignoring cache and version changes</param>
        /// <returns>IPlanningDataProvider</returns>
        IPlanningDataProvider Create(ICredential credential, IRequestCustomization requestCustomization, bool useVersionedProvider, InstanceInfo instanceInfo);

        /// <summary>
        /// Chooses behaviour from a PlanningRequestType value (Default, Instance or Telemetry)
        /// instead of the caching and versioning flags that the other Create overloads take.
        /// </summary>
        IPlanningDataProvider Create(ICredential credential, IRequestCustomization requestCustomization, InstanceInfo instanceInfo, PlanningRequestType requestType);

        /// <summary>
        /// Needs only a credential and instance info. It takes no request customization, no caching
        /// or versioning flag and no request type.
        /// </summary>
        IPlanningDataProvider CreateCacheProvider(ICredential credential, InstanceInfo instanceInfo);
    }
}
