using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Represents items that contain instance property values.
	/// </summary>
	public interface IDataInstancePropertyContainer
	{
		/// <summary>Gets the set of property values associated with this object.</summary>
		IEnumerable<InstancePropertyValueIdentity> PropertyValues { get; }

		/// <summary>Returns the specific property value with the indicated id, if it is defined.</summary>
		/// <param name="propertyIdentity">The desired instance property definition id.</param>
		/// <returns>Returns null if the value does not exist.</returns>
		InstancePropertyValueIdentity GetPropertyValue(Identity propertyIdentity);

		/// <summary>Sets the instance property value for this object.</summary>
		void SetPropertyValue(InstancePropertyValueIdentity propertyValue);

		/// <summary>Sets the instance property values for this object.</summary>
		void SetPropertyValues(IEnumerable<InstancePropertyValueIdentity> propertyValues);

		/// <summary>Take control of the set of properties on this object.</summary>
		/// <param name="propertyContainer">
		/// The set of properties to synchronize, replacing the set on this object.
		/// </param>
		void SyncPropertyValues(IDataInstancePropertyContainer propertyContainer);
	}
}
