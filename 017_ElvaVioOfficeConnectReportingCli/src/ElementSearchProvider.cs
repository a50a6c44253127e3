/*
 * Runs an element search for the given text and paging window. It then turns the children of the
 * returned element into search items, keeping the total count reported by the search.
 */
using System.Threading.Tasks;

using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
	public class ElementSearchProvider
	{
		private readonly IReportElementSearch reportElementSearch;

		public ElementSearchProvider(IReportElementSearch elementSearch)
		{
			this.reportElementSearch = Throw.IfNull(elementSearch, nameof(elementSearch));
		}

		public async Task<OfficeConnect.Clients.OperationResult<ISearchItem>> SearchElementsAsync(string searchText, int offset, int limit)
		{
			var options = new ElementSearchOptions(searchText);
			var elementResult = await this.reportElementSearch.SearchElementsAsync(options, offset, limit).ConfigureAwait(false);
			// Only the root's children become results; the root element itself is not returned.
			var result = ElementSearchResultHelper.CreateSearchResult(elementResult.Element.Children, elementResult.TotalCount);

			return result;
		}
	}
}
