using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Used to uniquely identify <see cref="InstancePropertyValue"/>s. 
	/// </summary>
	/// <remarks>
	/// Since an <see cref="InstancePropertyValueIdentity"/> reflects only the associated value provided
	/// by the <see cref="IReportDataContext"/> via <see cref="IReportDataContext.GetPropertiesValues"/>,
	/// and assuming that the underlying values for <see cref="IReportDataContext.GetPropertiesValues"/>
	/// don't change, multiple <see cref="IReport"/>s might use different sub-sets of possible
	/// property values, but their use of any one property describes the same property.
	/// </remarks>
	public abstract class InstancePropertyValueIdentity : Identity
	{
		/// <summary>
		/// The name of the XML element that will be used to serialize <see cref="InstancePropertyValueIdentity"/> instances.
		/// </summary>
		public const string XmlElementName = "propertyValue";

		/// <summary>
		/// The name of the XML attribute that will be used to serialize the ID of an <see cref="InstancePropertyValueIdentity"/>.
		/// </summary>
		public const string IdAttributeName = "id";


		/// <summary>
		/// The identity of the associated property.
		/// </summary>
		public Identity PropertyIdentity { get; protected set; }

		/// <summary>
		/// The label to show when an instance doesn't have a value for the associated property.
		/// </summary>
		/// <value>The unknown value label.</value>
		/// <remarks>
		/// The associated <see cref="IReportDataContext"/> determines what to return from
		/// <see cref="IReportDataContext.GetPropertiesValues"/> when an instance does not
		/// have a value for the property.
		/// </remarks>
		public virtual string UnknownValueLabel
		{
			// The base implementation returns an empty label. Derived classes override this to
			// show text for instances that have no value.
			get { return string.Empty; }
		}

		/// <summary>
		/// The property identity is stored without a null check, so a derived class can pass null
		/// here.
		/// </summary>
		protected InstancePropertyValueIdentity(Identity propertyIdentity)
		{
			this.PropertyIdentity = propertyIdentity;
		}
	}
}
