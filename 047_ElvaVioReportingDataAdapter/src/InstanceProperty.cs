using System;
using System.Collections.Generic;

using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Represents an instance property which belongs to a <see cref="DataInstance"/> found in a <see cref="IReportDataContext"/>.
	/// </summary>
	public sealed class InstanceProperty : IEquatable<InstanceProperty>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="InstanceProperty"/> class.
		/// </summary>
		/// <param name="identity">The property identity.</param>
		/// <param name="name">The property name.</param>
		/// <param name="instanceIdentity">The data instance identity.</param>
		/// <param name="propertyValues">The values associated with this instance property.</param>
		public InstanceProperty(Identity identity, string name, Identity instanceIdentity, IEnumerable<InstancePropertyValue> propertyValues)
		{
			// All four arguments are required. An empty values sequence is still accepted.
			if (identity == null) throw new ArgumentNullException("identity");
			// The thrown ArgumentException has no parameter name.
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("Property name can't be null or empty.");
			if (instanceIdentity == null) throw new ArgumentNullException("instanceIdentity");
			if (propertyValues == null) throw new ArgumentNullException("propertyValues");

			Identity = identity;
			Name = name;
			InstanceIdentity = instanceIdentity;
			// The values sequence is held by reference and is not copied.
			Values = propertyValues;
		}

		/// <summary>
		/// Gets the identity of the instance property.
		/// </summary>
		/// <value>The instance property identity.</value>
		public Identity Identity { get; }

		/// <summary>
		/// Gets the name of the instance property.
		/// </summary>
		/// <value>The name of the instance property.</value>
		public string Name { get; }

		/// <summary>
		/// Gets the identity of the data instance to which the property belongs.
		/// </summary>
		/// <value>The instance identity.</value>
		public Identity InstanceIdentity { get; }

		/// <summary>
		/// Gets the collection of values associated with this instance property.
		/// </summary>
		/// <value>The values for the instance property.</value>
		public IEnumerable<InstancePropertyValue> Values { get; }

		/// <summary>
		/// Indicates whether the current first <see cref="InstanceProperty"/> is equal to
		/// the second <see cref="InstanceProperty" />.
		/// </summary>
		/// <param name="other">A second <see cref="InstanceProperty"/> to compare with the current one.</param>
		/// <returns><see langword="true" /> if the current first <see cref="InstanceProperty"/>
		/// is equal to the second <see cref="InstanceProperty" />; otherwise, <see langword="false" />.
		/// </returns>
		public bool Equals(InstanceProperty other)
		{
			// Equality uses only Identity. Two properties with different names or values but the
			// same identity count as equal.
			if (other == null) return false;
			// Identity is never null after construction, so this call cannot throw on the
			// receiver.
			return Identity.Equals(other.Identity);
		}

		/// <summary>
		/// Indicates whether the current first object is equal to
		/// the second object.
		/// </summary>
		/// <param name="obj">A second object to compare with the current one.</param>
		/// <returns><see langword="true" /> if the current first object
		/// is equal to the second object; otherwise, <see langword="false" />.
		/// </returns>
		public override bool Equals(object obj)
		{
			InstanceProperty prop = obj as InstanceProperty;
			if (prop == null) return false;
			return this.Equals(prop);
		}

		/// <summary>
		/// Returns the hash code for this instance property.
		/// </summary>
		/// <returns>The hash code for this instance property.</returns>
		public override int GetHashCode()
		{
			// The hash uses only Identity, matching Equals.
			return Identity.GetHashCode();
		}
	}
}
