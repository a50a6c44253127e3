using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Controller;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Service to refresh dynamic info as defined by use of the Label Definition on
	/// the sheet.
	/// </summary>
	public interface ILabelRefreshService
	{
		/// <summary>
		/// Resolves dynamic info and returns the results.
		/// </summary>
		/// <param name="sheet">Where to refresh all dynamic info.</param>
		/// <param name="criteriaProvider">Provides criteria from the session and
		/// criteria view.</param>
		/// <param name="currentRefreshDate">Currnent refresh date</param>
		/// <returns>Results of the refresh - a collection of cell coordinates and
		/// the before/after values.</returns>
		Task<IEnumerable<CellResult>> ResolveLabelDefinitionsAsync(Sheet sheet, ICriteriaProvider criteriaProvider, DateTime currentRefreshDate);

		/// <summary>
		/// Resolves dynamic infor at the specified coordinates and returns the results.
		/// </summary>
		/// <param name="sheet">Where to refresh dynamic info.</param>
		/// <param name="criteriaProvider">Provides criteria from the session and
		/// criteria view.</param>
		/// <param name="rows">Rows to refresh.</param>
		/// <param name="columns">Columns to refresh.</param>
		/// <param name="currentRefreshDate">Currnent refresh date.</param>
		/// <returns>Results of the refresh - a collection of cell coordinates and
		/// the before/after values.</returns>
		Task<IEnumerable<CellResult>> ResolveLabelDefinitionsAsync(Sheet sheet, ICriteriaProvider criteriaProvider, IEnumerable<int> rows, IEnumerable<int> columns, DateTime currentRefreshDate);
	}
}
