using System;

using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Represents a possible value which can be assigned to a particular <see cref="InstanceProperty"/>
	/// found on <see cref="DataInstance"/> objects found in a <see cref="IReportDataContext"/>.
	/// </summary>
	public sealed class InstancePropertyValue : IEquatable<InstancePropertyValue>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InstancePropertyValue"/> class.
		/// </summary>
		/// <param name="identity">The value identity.</param>
		/// <param name="label">The value label.</param>
		/// <param name="value">The value.</param>
		/// <param name="isDefault">if set to <see langword="true" />, indicates that the value is the instance property default value.</param>
		public InstancePropertyValue(InstancePropertyValueIdentity identity, string label, string value, bool isDefault)
		{
			if (identity == null) throw new ArgumentNullException("identity");
			// Both label and value must be non-empty. An empty string is rejected just like null.
			if (string.IsNullOrEmpty(label)) throw new ArgumentException("Value can't be null or empty.", "label");
			if (string.IsNullOrEmpty(value)) throw new ArgumentException("Value can't be null or empty.", "value");

			Identity = identity;
			Label = label;
			Value = value;
			IsDefault = isDefault;
		}

		/// <summary>
		/// Gets the identity of this instance property value.
		/// </summary>
		/// <value>This instance property value identity.</value>
		public InstancePropertyValueIdentity Identity { get; }

		/// <summary>
		/// Gets the label of this instance property value.
		/// </summary>
		/// <value>This instance property value label.</value>
		public string Label { get; }

		/// <summary>
		/// Gets the instance property value.
		/// </summary>
		/// <value>The instance property value.</value>
		public string Value { get; }

		/// <summary>
		/// Gets a value indicating whether this value is the default value for the associated <see cref="InstanceProperty"/>.
		/// </summary>
		/// <value><see langword="true"/> if this value is the default value for the associated
		/// <see cref="InstanceProperty"/>; otherwise, <see langword="false" />.</value>
		public bool IsDefault { get; }

		/// <inheritdoc />
		public bool Equals(InstancePropertyValue other)
		{
			if (other == null) return false;

			// Equality uses only Identity, so Label, Value and IsDefault do not affect comparisons
			// or hashing.
			return this.Identity.Equals(other.Identity);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			InstancePropertyValue value = obj as InstancePropertyValue;
			if (value == null) return false;
			return Equals(value);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// The hash matches Equals because both depend on Identity alone.
			return Identity.GetHashCode();
		}
	}
}
