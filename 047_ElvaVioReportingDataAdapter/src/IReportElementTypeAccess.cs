using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>Provides element type access for specific reporting data store.</summary>
	public interface IReportElementTypeAccess
	{
		/// <summary>
		/// Gets a node for each of the specified type identifiers.
		/// </summary>
		/// <param name="elementTypeIds">The identifiers to search for.</param>
		/// <returns>The set of element types that match the input identifiers.</returns>
		/// <remarks>
		/// Collection can be empty if none of the Ids matched an element type at the source.
		/// Missing/unmatched elements are not expliticly returned in the collection.
		/// </remarks>
		Task<IKeyedResult<Identity, ReportElementType>> GetElementTypesAsync(IEnumerable<Identity> elementTypeIds);

		/// <summary>Gets the resolved element type for each of the specified types.</summary>
		/// <param name="types">The types to resolve.</param>
		/// <returns>The resolved types keyed by the input types.</returns>
		Task<IKeyedResult<ReportElementType, ReportElementType>> GetResolvedElementTypesAsync(IEnumerable<ReportElementType> types);

		/// <summary>
		/// Gets a list of restricted types.
		/// </summary>
		/// <returns>The list of restricted types.</returns>
		Task<IEnumerable<ReportElementType>> GetRestrictedTypesAsync();

		/// <summary>Determines the filter only requirement for the specified element type.</summary>
		Task<bool> IsFilterOnlyAsync(ReportElementType elementType);

		/// <summary>Gets those of the specified element types that are filter only.</summary>
		Task<IEnumerable<ReportElementType>> GetFilterOnlyTypesAsync(IEnumerable<ReportElementType> elementTypes);
	}
}
