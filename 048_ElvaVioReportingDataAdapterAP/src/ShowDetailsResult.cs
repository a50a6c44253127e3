using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.Reporting.DataAdapter.AP
{

	class ShowDetailsResult : TableCoordinateActionResult
	{
		/// <summary>
		/// Success result: the cells are wrapped in a DetailTable of rowCount by columnCount.
		/// </summary>
		public ShowDetailsResult(IEnumerable<DetailCell> cells, int rowCount, int columnCount, bool hasData)
			: base(new DetailTable(rowCount, columnCount, cells, hasData), true)
		{
		}

		/// <summary>
		/// Success result whose table size is read from the cells, which are enumerated once here;
		/// it has data when a cell lies below the header row.
		/// </summary>
		public ShowDetailsResult(IEnumerable<DetailCell> cells)
			: this(cells.ToList())
		{
		}

		/// <summary>
		/// Success result of a single cell that holds a text to show.
		/// </summary>
		public ShowDetailsResult(DetailCell cell)
			: this(new[] { cell }, 1, 1, true)
		{
		}

		private ShowDetailsResult(List<DetailCell> cells)
			: this(cells, cells.Count == 0 ? 0 : cells.Max(c => c.Row) + 1, cells.Count == 0 ? 0 : cells.Max(c => c.Column) + 1, cells.Any(c => c.Row > 0))
		{
		}

		/// <summary>
		/// Error-only result; undefinedTableInfo is passed on as null.
		/// </summary>
		public ShowDetailsResult(string errorMessage)
			: this(errorMessage, null)
		{
		}

		public ShowDetailsResult(string errorMessage, string undefinedTableInfo)
			: base(errorMessage, undefinedTableInfo)
		{
		}
	}
}
