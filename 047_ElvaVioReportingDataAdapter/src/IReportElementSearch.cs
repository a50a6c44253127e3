using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>Provides search access to the DataAdapter metadata.</summary>
	public interface IReportElementSearch
	{
		/// <summary>Searches the element collection this instance covers for the string value provided.</summary>
		Task<ElementAccessResult> SearchElementsAsync(ElementSearchOptions searchOptions);

		/// <summary>Performs a scoped or constrained search, searching the collection for matches.</summary>
		Task<ElementAccessResult> SearchElementsAsync(ElementSearchOptions searchOptions, Identity searchScopeId);

		/// <summary>Searches the element collection using the given options.</summary>
		/// <param name="searchOptions">The search string and search type(s) to point towards elements.</param>
		/// <param name="offset">The well-defined offset from the first sorted element on which to start
		/// producing results.</param>
		/// <param name="limit">The number of elements to produce in the result.</param>
		/// <returns>The set of matching elements (up to the specified limit).</returns>
		Task<ElementAccessResult> SearchElementsAsync(ElementSearchOptions searchOptions, int offset, int limit);

		/// <summary>Performs a scoped or constrained search, searching the collection for matches.</summary>
		/// <param name="searchOptions">The search string and search type(s) to point towards elements.</param>
		/// <param name="offset">The well-defined offset from the first sorted element on which to start
		/// producing results.</param>
		/// <param name="limit">The number of elements to produce in the result.</param>
		/// <param name="searchScopeId">The identifier that describes the location to search within.</param>
		/// <returns>The set of matching elements (up to the specified limit).</returns>
		Task<ElementAccessResult> SearchElementsAsync(ElementSearchOptions searchOptions, int offset, int limit, Identity searchScopeId);
	}

	/// <summary>Provides element search option specificity.</summary>
	public enum ElementSearchType
	{
		/// <summary>Indicates a search for a specific string in the element name.</summary>
		Name = 0,

		/// <summary>Indicates a search for a specific string in the element description.</summary>
		Description = 1,

		/// <summary>Indicates a search for an element matching in either the name or description.</summary>
		NameOrDescription = 2
	}
}
