/*
 * Declares highlighting on a grid presenter: Apply returns FormatLocation values grouped by
 * RangeFormat as an ILookup, and Clear takes that same lookup type as previousFormatting and
 * returns a sequence of Location.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Locations;
using OfficeConnectSheet = ElvaVio.OfficeConnect.DocumentModel.Sheet;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	public interface IReportHighlightService
	{
		ILookup<RangeFormat, FormatLocation> Apply(IGridPresenter gridPresenter, OfficeConnectSheet sheet);

		/// <summary>
		/// Adds cell addresses plus row and column indexes, as int sequences, to the sheet-wide
		/// form.
		/// </summary>
		ILookup<RangeFormat, FormatLocation> Apply(IGridPresenter gridPresenter, OfficeConnectSheet sheet, IEnumerable<CellAddress> cells, IEnumerable<int> rows, IEnumerable<int> columns);

		IEnumerable<Location> Clear(IGridPresenter gridPresenter, ILookup<RangeFormat, FormatLocation> previousFormatting);

		/// <summary>
		/// Mirrors the targeted Apply overload, so the same cells, rows and columns can be passed
		/// to both.
		/// </summary>
		IEnumerable<Location> Clear(IGridPresenter gridPresenter, ILookup<RangeFormat, FormatLocation> previousFormatting, IEnumerable<CellAddress> cells, IEnumerable<int> rows, IEnumerable<int> columns);
	}
}
