/*
 * Declares checking, enabling, applying and disabling of set values: CanSetValues and
 * EnableSetValues take a workbook client and locations, while SetValues and UpdateFormatting
 * identify the target by workbook Identity and sheet Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	public interface ISetValuesService
	{
		RuleResult CanSetValues(IWorkbookClient workbookClient, IEnumerable<ILocationInfo> locations);

		Task<EnableSetValuesResult> EnableSetValues(IWorkbookClient workbookClient, IEnumerable<ILocationInfo> locations);

		/// <summary>
		/// The only member returning Task&lt;bool&gt;, and it names its target through a worksheet
		/// client rather than a sheet Guid.
		/// </summary>
		Task<bool> DisableSetValuesAsync(IWorkbookClient workbookClient, IWorksheetClient worksheetClient);

		Task<SetValuesResult> SetValues(Identity workbookIdentity, Guid sheetId);

		/// <summary>
		/// Adds an excludeErrors flag to the two-argument SetValues.
		/// </summary>
		Task<SetValuesResult> SetValues(Identity workbookIdentity, Guid sheetId, bool excludeErrors);

		void UpdateFormatting(Identity workbookIdentity, Guid sheetId, bool applyFormatting);
	}
}
