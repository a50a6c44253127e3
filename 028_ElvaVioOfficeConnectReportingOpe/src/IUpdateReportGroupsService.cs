/*
 * Declares checks and updates for report groups in a workbook, and a SwitchableFeature enum in the
 * same namespace.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	public interface IUpdateReportGroupsService
	{
		bool CanUpdateGroups(IWorkbookClient workbookClient);

		bool ContainsGroups(IWorkbookClient workbookClient);

		bool ContainsGroups(IWorkbookClient workbookClient, IEnumerable<Guid> sheetIds);

		UpdateGroupsResult UpdateGroups(IWorkbookClient workbookClient);

		UpdateGroupsResult UpdateGroups(IWorkbookClient workbookClient, ElvaVio.OfficeConnect.Reporting.DocumentModel.ReportScope reportScope);

		/// <summary>
		/// Handles one ReportGroupInfo and returns a ReportScope, whereas UpdateGroups returns an
		/// UpdateGroupsResult and its second overload takes a ReportScope.
		/// </summary>
		ElvaVio.OfficeConnect.Reporting.DocumentModel.ReportScope UpdateGroup(IWorkbookClient workbookClient, ReportGroupInfo reportGroupInfo);
	}

	/// <summary>
	/// None is declared first, so it has the value zero and is what an unset SwitchableFeature
	/// field holds.
	/// </summary>
	public enum SwitchableFeature
	{
		None,
		ApplyLabels,
		Refresh,
		ApplyElements,
		WorkbookSettings,
		ClearElements,
		ClearData,
		UpdateElements,
		RefreshBook,
		EnableSuppression,
		DisableSuppression,
	}
}
