using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A data source instance tied to one data adapter; property values are stored lazily and stay
    /// null until first written.
    /// </summary>
    public class DataInstance : Instance<DataInstance>, IShallowCloneable<DataInstance>, IDataInstancePropertyContainer
    {
        public DataInstance(Identity id, string name, int dataAdapterId)
            : this(id, name, dataAdapterId, false, false)
        {
        }

        public DataInstance(Identity id, string name, int dataAdapterId, bool isDefault, bool areElementsSecured)
            : base(id, name, isDefault, areElementsSecured)
        {
            // Validation runs after the base constructor, so the base receives the name before
            // this check can reject it.
            if (string.IsNullOrEmpty(name))
            {
                throw new System.ArgumentException("Value can't be null or empty.", nameof(name));
            }

            DataAdapterId = dataAdapterId;
        }

        public int DataAdapterId { get; }

        /// <summary>
        /// Two instances are equal only when the base equality holds and they belong to the same
        /// data adapter id.
        /// </summary>
        public override bool Equals(object obj)
        {
            var equals = base.Equals(obj);
            if (!equals)
            {
                return equals;
            }

            var other = obj as DataInstance;

            return other != null && DataAdapterId == other.DataAdapterId;
        }

        /// <summary>
        /// Mixes in DataAdapterId so the hash stays consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return GeneralUtility.CombineHashCodes(base.GetHashCode(), DataAdapterId);
        }

        /// <summary>
        /// Returns the labels of a report element.
        /// </summary>
        /// <returns>The labels of a report element.</returns>  
        public virtual IEnumerable<LabelDefinition> SupportedLabels
        {
            get { return Enumerable.Empty<LabelDefinition>(); }
        }

        /// <summary>
        /// Returns the properties of the Instance.
        /// </summary>      
        public IEnumerable<InstancePropertyValueIdentity> PropertyValues => propertyValues?.PropertyValues ?? Enumerable.Empty<InstancePropertyValueIdentity>();

        /// <summary>
        /// Gets the label value of a label definition for this instance.
        /// </summary>
        /// <param name="labelId">The label id.</param>
        /// <returns>The value of the specified label for this instance.</returns>
        public virtual string GetLabelValue(int labelId)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the label display name of a label definition for this instance.
        /// </summary>
        /// <param name="labelId">The label id.</param>
        /// <returns>The display name of the specified label for this instance.</returns>
        public virtual string GetLabelDisplayName(int labelId)
        {
            return string.Empty;
        }

        /// <summary>
        /// Sets the property value.
        /// </summary>
        /// <param name="propertyValue">The property value to set.</param>      
        public void SetPropertyValue(InstancePropertyValueIdentity propertyValue)
        {
            InitializePropertyContainer();
            propertyValues.SetPropertyValue(propertyValue);
        }

        /// <summary>
        /// Gets the value of a given property identity.
        /// </summary>
        /// <returns>The property value, null if the property doesn't exist.</returns>
        public InstancePropertyValueIdentity GetPropertyValue(Identity propertyIdentity)
        {
            // Returns null both when nothing was ever set and when the identity is unknown.
            return propertyValues?.GetPropertyValue(propertyIdentity);
        }

        /// <summary>
        /// Sync with given property container; clears all values if the container is null.
        /// </summary>  
        public void SyncPropertyValues(IDataInstancePropertyContainer propertyContainer)
        {
            InitializePropertyContainer();
            propertyValues.SyncPropertyValues(propertyContainer);
        }

        /// <summary>
        /// Sets the property values.
        /// </summary>  
        public void SetPropertyValues(IEnumerable<InstancePropertyValueIdentity> propertyValues)
        {
            InitializePropertyContainer();
            this.propertyValues.SetPropertyValues(propertyValues);
        }

        public virtual string LabelCategoryName => string.Empty;

        /// <summary>
        /// Copies identity, flags and SessionTimeout only; property values and other state are not
        /// carried over.
        /// </summary>
        public virtual DataInstance ShallowClone()
        {
            return new DataInstance(Id, Name, DataAdapterId, IsDefault, AreElementsSecured)
            {
                SessionTimeout = SessionTimeout,
            };
        }

        /// <summary>
        /// Compares property values as sets, so order and duplicates in the sequences do not
        /// matter; two instances with no values compare equal.
        /// </summary>
        public bool ArePropertiesEqual(DataInstance other)
        {
            if (other == null)
            {
                return false;
            }

            var thisPropertyValuesExist = PropertyValues.Any();
            var otherPropertyValuesExist = other.PropertyValues.Any();

            if (!thisPropertyValuesExist && !otherPropertyValuesExist)
            {
                return true;
            }

            // Exactly one side has values, so they cannot match.
            if (thisPropertyValuesExist ^ otherPropertyValuesExist)
            {
                return false;
            }

            return PropertyValues.ToHashSet().SetEquals(other.PropertyValues);
        }

        private void InitializePropertyContainer()
        {
            if (propertyValues == null)
            {
                propertyValues = new DataInstancePropertyValueSet();
            }
        }

        private DataInstancePropertyValueSet propertyValues;
    }
}
