using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Applies and clears highlighting formats. Apply returns a lookup from format to the locations
	/// it was applied to. Keep that lookup and hand it back to Clear, because clearing works from
	/// that mapping. Clearing everything returns an empty list. Clearing a sub-area of cells, rows
	/// and columns returns the locations whose formatting was left in place because of a manual
	/// override.
	/// </summary>
	public interface IReportHighlightService
	{
		/// <summary>
		/// Applies highlighting formatting to the cells in the whole sheet where it is defined in the report definition. It also returns a mapping
		/// of location to format, which enables easy clearing of the whole sheet highlighting or only a sub-area.
		/// </summary>
		/// <param name="gridPresenter">Grid representation</param>
		/// <param name="sheet">Worksheet for which this formatting should take place</param> 
		/// <returns>Location to format mapping</returns>
		ILookup<RangeFormat, FormatLocation> Apply(IGridPresenter gridPresenter, Sheet sheet);

		/// <summary>
		/// Applies highlighting formatting to the given cells, as well as the rows and columns. It also returns a mapping
		/// of location to format, which enables easy clearing.
		/// </summary>
		/// <param name="gridPresenter">Grid representation</param>
		/// <param name="sheet">Worksheet for which this formatting should take place</param>
		/// <param name="cells">Cells to apply the highlighting to</param>
		/// <param name="rows">Rows to apply the highlighting to</param>
		/// <param name="columns">Columns to apply the highlighting to</param> 
		/// <returns>Location to format mapping</returns>
		ILookup<RangeFormat, FormatLocation> Apply(IGridPresenter gridPresenter, Sheet sheet, IEnumerable<CellAddress> cells, IEnumerable<int> rows, IEnumerable<int> columns);

		/// <summary>
		/// Clears all the formatting according to the given mapping.
		/// </summary>
		/// <param name="gridPresenter">Grid representation</param>
		/// <param name="previousFormatting">Details on all formatting introduced</param> 
		/// <returns>Empty list, since we are clearing all formatting</returns>
		IEnumerable<Location> Clear(IGridPresenter gridPresenter, ILookup<RangeFormat, FormatLocation> previousFormatting);

		/// <summary>
		/// Clears the formatting in the given area according to the given mapping and returns the locations where no formatting could be removed due
		/// to manual override.
		/// </summary>
		/// <param name="gridPresenter">Grid representation</param>
		/// <param name="previousFormatting">Details on all formatting introduced</param> 
		/// <param name="cells">Cells to clear formatting from</param>
		/// <param name="rows">Rows to clear formatting from</param>
		/// <param name="columns">Columns to clear formatting from</param>
		/// <returns>Locations not cleared due to manual override, if any</returns>
		IEnumerable<Location> Clear(IGridPresenter gridPresenter, ILookup<RangeFormat, FormatLocation> previousFormatting, IEnumerable<CellAddress> cells, IEnumerable<int> rows, IEnumerable<int> columns);
	}
}
