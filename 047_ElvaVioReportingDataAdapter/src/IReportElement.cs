using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>Represents an element of data querying and retrieval in a Supernova DataAdapter.</summary>
	/// <remarks>
	/// 
	/// <para>Clients can generally distinguish the element type based on the derived type of the identity.</para>
	/// 
	/// <para>Instances are immutable and only the derived editable values can be changed.</para>
	/// 
	/// <para>Instances of this type are best used in a temporary fashion. Immediately preceeding calls to AddOrUpdate from an existing instance.
	/// Other queries for the same element may have a different underlying derived type.</para>
	/// </remarks>
	public interface IReportElement<out TIdentity> where TIdentity : Identity
	{
		/// <summary>
		/// Gets the identity of the element.
		/// </summary>
		TIdentity Id { get; }

		/// <summary>
		/// Gets the name of the element.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets the description of the element.
		/// </summary>
		string Description { get; }

		/// <summary>
		/// Gets a value indicating whether the element is not for display.
		/// </summary>
		bool NotForDisplay { get; set; }

		/// <summary>
		/// Returns true for ReportElements that represent types and not instances.
		/// </summary>
		bool IsType { get; }
	}
}
