/*
 * Declares updating of report presentation from a CellValueSheetResult, in blocking and Task-based
 * pairs that each return a ReportPresentationResult.
 */
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	public interface IReportPresentationService
	{
		ReportPresentationResult Update(CellValueSheetResult sheetRefreshResult);

		Task<ReportPresentationResult> UpdateAsync(CellValueSheetResult sheetRefreshResult);

		/// <summary>
		/// These overloads also take an asynchronous worksheet client and a CancellationToken; the
		/// shorter forms take neither.
		/// </summary>
		ReportPresentationResult Update(CellValueSheetResult sheetRefreshResult, IWorksheetClientAsync worksheetClient, CancellationToken cancellationToken);

		Task<ReportPresentationResult> UpdateAsync(CellValueSheetResult sheetRefreshResult, IWorksheetClientAsync worksheetClient, CancellationToken cancellationToken);
	}
}
