using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Updates saved report groups for a book. Check CanUpdateGroups first. Stacked sheets have no
	/// hierarchy, and group primary and possible members come from the hierarchy, so groups there
	/// cannot be updated. ContainsGroups can limit the check to given sheet ids. UpdateGroup
	/// returns the new report scope, so callers should use it instead of the scope they held
	/// before.
	/// </summary>
	public interface IUpdateReportGroupsService
	{
		/// <summary>
		/// Returns true if the report allows for group updating. If the sheet is stacked, then groups cannot be
		/// updated because the primary/possible members are not available (these are derived from the hierarchy,
		/// and for stacked sheets, there is no hierarchy available).
		/// </summary>
		/// <returns>True if group updating support.</returns>
		bool CanUpdateGroups(IWorkbookClient workbookClient);

		/// <summary>
		/// Determines if any of the sheets in the book contain groups.
		/// </summary>
		/// <returns>true if the book contains saved groups</returns>
		bool ContainsGroups(IWorkbookClient workbookClient);

		/// <summary>
		/// Determines if any of the sheets with given sheet ids contain groups.
		/// </summary>
		/// <returns>true if the book contains saved groups</returns>
		bool ContainsGroups(IWorkbookClient workbookClient, IEnumerable<Guid> sheetIds);

		/// <summary>
		/// Updates the report groups for the parts in the selection.
		/// </summary>  
		/// <param name="workbookClient">Provider for the workbook.</param>
		/// <returns>Whether the update was successful and if any modifications were made</returns>
		UpdateGroupsResult UpdateGroups(IWorkbookClient workbookClient);

		/// <summary>
		/// Updates the report groups for the parts in the selection.
		/// </summary>  
		/// <param name="workbookClient">Provider for the workbook.</param>
		/// <param name="reportScope">Report scope for the document</param>
		/// <returns>Whether the update was successful and if any modifications were made</returns>
		UpdateGroupsResult UpdateGroups(IWorkbookClient workbookClient, ReportScope reportScope);

		/// <summary>
		/// Updates the report groups for the named range specified.
		/// </summary>
		/// <param name="workbookClient">Provider for the workbook.</param>
		/// <param name="reportGroupInfo">Report group that should be updated</param> 
		/// <returns>New report scope after update.</returns>
		ReportScope UpdateGroup(IWorkbookClient workbookClient, ReportGroupInfo reportGroupInfo);
	}
}
