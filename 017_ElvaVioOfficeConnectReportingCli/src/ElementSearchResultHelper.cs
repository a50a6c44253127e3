/*
 * Turns report element nodes into identity search items with running numeric ids and a chain of
 * parent items. The counter is static, so ids keep rising across all calls and never restart.
 */
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
	public static class ElementSearchResultHelper
	{
		private static int idCounter;

		public static OfficeConnect.Clients.OperationResult<ISearchItem> CreateSearchResult(IEnumerable<IReportElementNode> elementNodes, int totalCount)
		{
			// Passes the shared static counter by reference, so every item and every parent built
			// in this call takes the next number.
			var items = elementNodes.Select(item => CreateSearchItem(item, ref idCounter)).ToList();
			var result = new OfficeConnect.Clients.OperationResult<ISearchItem>(items, totalCount);

			return result;
		}

		private static IdentitySearchItem CreateSearchItem(IReportElementNode node, ref int counter)
		{
			// The parent is built first, so ancestors get lower ids. For a node with a parent and
			// a grandparent, starting at 0, the grandparent gets 1, the parent 2 and the node 3.
			// Siblings get separate parent items with new ids.
			var parent = node.Parent != null ? CreateSearchItem(node.Parent, ref counter) : null;
			return new IdentitySearchItem(node.Value.Id, ++counter, node.Value.Name, node.Value.Description, parent);
		}
	}
}
