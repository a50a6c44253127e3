using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Describes the function of an element in the tree of organization hierarchy data
	/// in the current instance. Typically the instance is an entity model, and each element
	/// in the tree is an entity.
	/// </summary>
	public interface IHierarchyResult
	{
		/// <summary>
		/// Gets the element that should be treated as the default currency.
		/// </summary>
		ReportElement DefaultCurrency { get; }

		/// <summary>
		/// Gets the description of the default currency for the select hierarchy element.
		/// </summary>
		string DefaultCurrencyDescription { get; }


		/// <summary>
		/// The description of the currency of the selected hierarchy element.
		/// </summary>
		string HierarchyElementCurrencyDescription { get; }

		/// <summary>
		/// The default element identity considered the parent type for all other
		/// elements in this hiearchy.
		/// </summary>
		ReportElementType HierarchyType { get; }

		/// <summary>
		/// The identity of the default type for currency as defined
		/// by the implementation of this interface.
		/// </summary>
		ReportElementType DefaultCurrencyType { get; }

		/// <summary>
		/// Retrieves the element that should be treated as the default
		/// currency for the specified element.
		/// </summary>
		ReportElement GetCurrency(IOrganizationHierarchyIdentity organizationHierarchyIdentity);

		/// <summary>
		/// Determines if the identity is known to this instance and therefore does not require
		/// additional external fetching. For example, Entitymodel instanaces may, or may not,
		/// be complete depending on the fetching code that created them.
		/// <see cref="EntityModel.EntityModelElementAccess.GetHierarchyResultAsync()" />
		/// </summary>
		bool IsKnownHierarchyElement(IOrganizationHierarchyIdentity identity);
	}
}
