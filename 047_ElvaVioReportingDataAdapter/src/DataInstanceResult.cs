using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Holds the instance tree from a source plus the flat list of instance properties keyed by
    /// instance identity.
    /// </summary>
    public sealed class DataInstanceResult
    {
        private readonly IEnumerable<InstanceProperty> instanceProperties;

        public DataInstanceResult(IEnumerable<DataInstance> instances, IEnumerable<InstanceProperty> instanceProperties)
        {
            DataInstances = instances;
            this.instanceProperties = instanceProperties;
        }

        public IEnumerable<DataInstance> DataInstances { get; }

        /// <summary>
        /// Returns the default instance.
        /// </summary>
        /// <returns>The default instance.</returns>
        public DataInstance GetDefaultInstance()
        {
            // Picks the first instance flagged default in depth-first order, anywhere in the tree;
            // with none flagged it falls back to the first top-level instance, or null when the
            // list is empty.
            return FindInstance(DataInstances, i => i.IsDefault) ?? DataInstances.FirstOrDefault();
        }

        /// <summary>
        /// Returns an instance given its id.
        /// </summary>
        /// <param name="instanceIdentity">A identity that represents the instance.</param>
        /// <returns>The matching instance or descendant.</returns>
        public DataInstance GetInstance(Identity instanceIdentity)
        {
            Throw.IfNull(instanceIdentity, nameof(instanceIdentity));
            return FindInstance(DataInstances, i => i.Id.Equals(instanceIdentity));
        }

        /// <summary>
        /// Returns instance properties for instance.
        /// </summary>
        /// <param name="instanceIdentity">A identity that represents the instance.</param>
        /// <returns>A property list.</returns>
        public IEnumerable<InstanceProperty> GetInstanceProperties(Identity instanceIdentity)
        {
            // A null property list gives an empty result instead of null.
            return instanceProperties?.Where(p => p.InstanceIdentity.Equals(instanceIdentity))
                ?? Enumerable.Empty<InstanceProperty>();
        }

        /// <summary>
        /// Returns instance property values for instance properties.
        /// </summary>
        /// <param name="instanceIdentity">A identity that represents the instance</param>
        /// <param name="instanceProperty">A 'InstanceProperty' it contains the instance property values.</param>
        /// <returns>A list of instance property values for instance properties.</returns>
        public IEnumerable<InstancePropertyValue> GetInstancePropertyValues(Identity instanceIdentity, InstanceProperty instanceProperty)
        {
            // Returns the values of the first property matching both instance and property
            // identity; a null instanceProperty throws when the list is non-null.
            return instanceProperties?.FirstOrDefault(p => p.InstanceIdentity.Equals(instanceIdentity) && p.Identity.Equals(instanceProperty.Identity))?.Values
                ?? Enumerable.Empty<InstancePropertyValue>();
        }

        /// <summary>
        /// Depth-first, pre-order search: a parent is tested before its children, and the first
        /// match wins.
        /// </summary>
        private static DataInstance FindInstance(IEnumerable<DataInstance> instances, Predicate<DataInstance> predicate)
        {
            foreach (var instance in instances)
            {
                if (predicate(instance))
                {
                    return instance;
                }

                var foundInstance = FindInstance(instance.Children, predicate);
                if (foundInstance != null)
                {
                    return foundInstance;
                }
            }

            return null;
        }
    }
}
