/*
 * Declares read-only queries on set-values state keyed by workbook Identity, sheet Guid and cell
 * address, plus events raised when set values are toggled or pending changes are updated.
 */
using System;
using System.Collections.Generic;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	public interface ISetValuesInfoProvider
	{
		event EventHandler<SetValuesEventArgs> SetValuesToggled;

		event EventHandler<HasPendingChangesEventArgs> HasPendingChangesUpdated;

		SetValuesInfoResult GetSetValuesInfo(Identity workbookIdentity, Guid sheetId, CellAddress address);

		bool HasPendingChanges(Identity workbookIdentity, Guid sheetId);

		/// <summary>
		/// The three IsSetValuesEnabled overloads narrow from no scope, to one workbook, to one
		/// sheet of a workbook.
		/// </summary>
		bool IsSetValuesEnabled();

		bool IsSetValuesEnabled(Identity workbookIdentity);

		bool IsSetValuesEnabled(Identity workbookIdentity, Guid sheetId);

		/// <summary>
		/// Returns sheet Guids, which can be fed back into the sheet-level queries with the same
		/// workbook Identity.
		/// </summary>
		IEnumerable<Guid> GetSetValuesSheets(Identity workbookIdentity);

		ReportScope GetSetValuesScope(Identity workbookIdentity, Guid sheetId);
	}
}
