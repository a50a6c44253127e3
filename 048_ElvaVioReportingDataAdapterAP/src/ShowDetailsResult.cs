using System.Collections.Generic;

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
