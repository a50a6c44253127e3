/*
 * Keeps at most one InstancePropertyValueIdentity per PropertyIdentity in a dictionary, and a
 * later value replaces an earlier one with the same identity. Passing null to SetPropertyValues or
 * SyncPropertyValues empties the set. A non-null sequence or container is merged in rather than
 * replacing the contents, so identities missing from it keep their old values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class DataInstancePropertyValueSet : IDataInstancePropertyContainer
    {
        /// <summary>
        /// A live view of the dictionary's values, so later sets and clears show through without
        /// re-reading.
        /// </summary>
        public IEnumerable<InstancePropertyValueIdentity> PropertyValues => propertyValues.Values;

        public DataInstancePropertyValueSet()
        {
        }

        public DataInstancePropertyValueSet(IEnumerable<InstancePropertyValueIdentity> propertyValues)
        {
            if (propertyValues != null)
            {
                // Null entries are skipped here, whereas SetPropertyValue throws on null;
                // duplicates keep the last one, e.g. two values for identity A leave the second.
                foreach (var value in propertyValues.Where((v) => v != null))
                {
                    this.propertyValues[value.PropertyIdentity] = value;
                }
            }
        }

        public void SetPropertyValue(InstancePropertyValueIdentity propertyValue)
        {
            if (propertyValue == null)
            {
                throw new ArgumentNullException(nameof(propertyValue));
            }

            propertyValues[propertyValue.PropertyIdentity] = propertyValue;
        }

        public void SetPropertyValues(IEnumerable<InstancePropertyValueIdentity> propertyValues)
        {
            if (propertyValues == null)
            {
                this.propertyValues.Clear();
                return;
            }

            // Each item goes through SetPropertyValue, so a null element throws
            // ArgumentNullException after earlier elements were already applied.
            foreach (InstancePropertyValueIdentity propertyValue in propertyValues)
            {
                SetPropertyValue(propertyValue);
            }
        }

        public InstancePropertyValueIdentity GetPropertyValue(Identity propertyIdentity)
        {
            // A missing identity yields null rather than an exception.
            if (!propertyValues.TryGetValue(propertyIdentity, out var propertyValue))
            {
                return null;
            }

            return propertyValue;
        }

        public void SyncPropertyValues(IDataInstancePropertyContainer propertyContainer)
        {
            if (propertyContainer == null)
            {
                propertyValues.Clear();
            }
            else
            {
                // This is a merge: given {A,B} here and {B',C} in the container, the result is
                // {A,B',C}.
                SetPropertyValues(propertyContainer.PropertyValues);
            }
        }

        private readonly Dictionary<Identity, InstancePropertyValueIdentity> propertyValues = new();
    }
}
