/*
 * Declares clearing of report values: the parameterless form streams ReportMessage values as an
 * IAsyncEnumerable, while the sheet-and-locations form returns all messages together from one
 * Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	public interface IReportValueClearingOperation
	{
		IAsyncEnumerable<ReportMessage> ClearAsync();

		Task<IEnumerable<ReportMessage>> ClearAsync(ElvaVio.OfficeConnect.DocumentModel.Sheet sheet, IEnumerable<Location> locations);
	}
}
