using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Reporting.Services.Common;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services.Client
{
    /// <summary>
    /// This class serves as a provider for Instance Identities.
    /// </summary>
    public class InstanceProvider : IInstanceProviderAsync
    {
        private readonly IInstanceDataAdapterClient instanceClient;
        private readonly int adapterId;
        private readonly ConnectionInfo connectionInfo;

        /// <summary>
        /// Cached instance list, filled on first use and replaced only when an update is forced;
        /// there is no lock, so parallel first calls may each fetch it.
        /// </summary>
        private DataInstanceResult instanceResult;

        /// <summary>
        /// Creates a new instance of InstanceProvider to provide a <see cref="DataInstance"/> to be used to specify the reference point of data when dealing with report templates.
        /// </summary>
        /// <param name="connectionInfo">The connection that was built for us by a factory.</param>
        /// <param name="instanceClient">A client for <see cref="IInstanceDataAdapterClient"/></param>
        /// <param name="adapterId">This is the integer representing the type of instances that we are adapting on.</param>
        public InstanceProvider(int adapterId, ConnectionInfo connectionInfo, IInstanceDataAdapterClient instanceClient)
        {
            // Zero is accepted as an adapter id; only negative values are rejected.
            this.adapterId = Throw.IfNegative(adapterId, nameof(adapterId));
            this.connectionInfo = Throw.IfNull(connectionInfo, nameof(connectionInfo));
            this.instanceClient = Throw.IfNull(instanceClient, nameof(instanceClient));
        }

        /// <summary>
        /// Gets an instance of <see cref="DataInstance"/> associated with <paramref name="instanceIdentity"/>
        /// </summary>
        /// <param name="instanceIdentity">The instance identity to gets the instance from.</param>
        /// <returns>An instance of <see cref="DataInstance"/> or null if no corresponding instance is found.</returns>
        public async Task<DataInstance> GetInstanceAsync(Identity instanceIdentity)
        {
            Throw.IfNull(instanceIdentity, nameof(instanceIdentity));

            // Uses the cached list, so a lookup costs a service call only the first time.
            var instanceResult = await GetInstancesAsync().ConfigureAwait(false);

            return instanceResult.GetInstance(instanceIdentity);
        }

        /// <summary>
        /// Gets an instance of <see cref="DataInstance"/> associated with <paramref name="instanceIdentity"/>
        /// with the property value(s) set for the instance.
        /// </summary>
        /// <param name="instanceIdentity">The instance identity to gets the instance from.</param>
        /// <param name="instanceProperties">The properties and the values to set for a specific instance.</param>
        /// <returns>An instance of <see cref="DataInstance"/> or null if no corresponding instance is found.</returns>
        public async Task<DataInstance> GetInstanceAsync(Identity instanceIdentity, IEnumerable<InstancePropertyValueIdentity> instanceProperties)
        {
            // The identity is checked by the overload called below, so only the property values
            // are checked here.
            Throw.IfNull(instanceProperties, nameof(instanceProperties));

            // Works on a shallow clone so the property values are not written onto the cached
            // instance that other callers get back.
            var dataInstance = (await this.GetInstanceAsync(instanceIdentity).ConfigureAwait(false))?.ShallowClone();
            // Skipped when no instance matches, in which case null is returned.
            dataInstance?.SetPropertyValues(instanceProperties);
            return dataInstance;
        }

        /// <summary>
        /// Gets the product features for the specified instance.
        /// </summary>
        /// <param name="instanceIdentity">The instance identity for the instance to provide the product features for.</param>
        /// <returns><see cref="InstanceProductFeatures"/> for the specified <paramref name="instanceIdentity"/> or if no corresponding instance exists, null.</returns>
        public async Task<InstanceProductFeatures> GetInstanceProductFeaturesAsync(Identity instanceIdentity)
        {
            Throw.IfNull(instanceIdentity, nameof(instanceIdentity));

            // Can be null for an unknown identity; that null is passed to the client unchanged.
            DataInstance activeInstance = await this.GetInstanceAsync(instanceIdentity).ConfigureAwait(false);
            return await this.instanceClient.GetInstanceProductFeaturesAsync(activeInstance, this.connectionInfo).ConfigureAwait(false);
        }

        /// <summary>
        /// Retrieve all available instance identities that are affected by a given entitlement.
        /// </summary>
        /// <returns>A <see cref="DataInstanceResult"/> containing for the instances that are available and the default instance.</returns>
        public async Task<DataInstanceResult> GetInstancesAsync(bool forceUpdate)
        {
            // With forceUpdate the list is fetched again even when cached, and the new result
            // replaces the cached one for all later calls.
            if (forceUpdate || this.instanceResult == null)
            {
                instanceResult = await instanceClient.GetInstancesAsync(this.adapterId, this.connectionInfo).ConfigureAwait(false);
            }

            return this.instanceResult;
        }

        /// <summary>
        /// Retrieve all available instance identities that are affected by a given entitlement.
        /// </summary>
        /// <returns>A <see cref="DataInstanceResult"/> containing for the instances that are available and the default instance.</returns>
        public async Task<DataInstanceResult> GetInstancesAsync()
        {
            // Never forces an update, so an existing cached list is reused.
            return await GetInstancesAsync(false).ConfigureAwait(false);
        }
    }
}
