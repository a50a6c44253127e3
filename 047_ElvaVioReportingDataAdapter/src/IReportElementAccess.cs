using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Provides access to report element metadata from the specified source.
	/// </summary>
	/// <remarks>
	/// Many clients will need the information described here, e.g. for element pickers,
	/// but code that depends on access to implementation specific features should use
	/// the methods in the metadata namespace instead.
	/// </remarks>
	public interface IReportElementAccess : IReportElementNavigation, IReportElementTypeAccess,
		IReportElementSearch
	{
		/// <summary>
		/// Gets the full set of elements specified by the given identifier collection.
		/// </summary>
		/// <param name="ids">
		/// The collection of ids to fetch from the source. If the source does not contain an id,
		/// the returned collection will not contain that id. No ordering of elements is guaranteed
		/// in the response.
		/// </param>
		/// <returns>The full set of elements matching the identifier collection.</returns>
		Task<IEnumerable<IReportElement<ReportElementIdentity>>> GetElementsAsync(
			IEnumerable<Identity> ids);

		/// <summary>
		/// Gets the full set of elements specified by the given identifier collection.
		/// </summary>
		/// <param name="ids">
		/// The collection of ids to fetch from the source. If the source does not contain an id,
		/// the returned collection will not contain that id. No ordering of elements is guaranteed
		/// in the response.
		/// </param>
		/// <returns>The full set of elements matching the identifier collection.</returns>
		Task<IEnumerable<IReportElement<ReportElementIdentity>>> GetElementsAsync(
			params Identity[] ids);

		/// <summary>
		/// Returns the report element with the given identity, or null
		/// if the element could not be found.
		/// </summary>
		Task<IReportElement<ReportElementIdentity>> GetElementAsync(Identity id);

		/// <summary>
		/// Returns the root nodes of all hierarchies supported on the current engine.
		/// </summary>
		/// <returns>The root nodes that begin all distinct hierarchies.</returns>
		Task<IEnumerable<IReportElementNode>> GetRootNodesAsync();

		/// <summary>
		/// Gets a node for each of the specified identifiers.
		/// </summary>
		/// <param name="ids">The identifiers to search for.</param>
		/// <returns>The set of nodes that match the input identifiers.</returns>
		/// <remarks>
		/// Collection can be empty if none of the IDs matched an element at the source.
		/// Missing/unmatched elements are not expliticly returned in the collection.
		/// </remarks>
		Task<IKeyedResult<Identity, IReportElementNode>> GetNodesAsync(
			IEnumerable<Identity> ids);

		/// <summary>Gets the current default element(s).</summary>
		Task<IEnumerable<ReportElement>> GetDefaultsAsync();

		/// <summary>Gets the set of restricted elements that sit at the root level of their
		/// own hierarchies.</summary>
		Task<IEnumerable<ReportElement>> GetRestrictedRootElementsAsync();

		/// <summary>Gets the set of required dependencies for places where elements can only
		/// be selected in tandem.</summary>
		Task<IEnumerable<RequiredElementTypeSet>> GetRequiredElementTypeSetsAsync();

		/// <summary>Gets the elements for the specified restricted types.</summary>
		Task<IEnumerable<ReportElement>> GetRestrictedElementsAsync(IEnumerable<ReportElementType> elementTypes);

		/// <summary>Gets the elements at the root of a type hierarchy for the specified restricted types.</summary>
		Task<IEnumerable<ReportElement>> GetRootRestrictedElementsAsync(IEnumerable<ReportElementType> elementTypes);

		/// <summary>Gets the source-specific hierarchy information data.</summary>
		Task<IHierarchyResult> GetHierarchyResultAsync();

        /// <summary>
        /// Temporary support for refresh.
        /// </summary>
        [Obsolete("This is a temporary hack to support refresh. Do not use this anywhere else.")]
        ReportElementResult ReportElementResult { get; }
    }
}
