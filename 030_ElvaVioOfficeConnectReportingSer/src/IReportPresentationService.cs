using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Writes a sheet's refresh result into the workbook. The overload with a worksheet client and
	/// cancellation token lets the caller target a worksheet and cancel the request.
	/// </summary>
	public interface IReportPresentationService
	{
		/// <summary>
		/// Executes the report's refresh result on an OfficeConnect workbook.
		/// </summary>
		/// <param name="sheetRefreshResult">Report's refresh result.</param>
		void Update(SheetResult sheetRefreshResult);

		/// <summary>
		/// Executes the report's refresh result on an OfficeConnect workbook.
		/// </summary>
		/// <param name="sheetRefreshResult">Report's refresh result.</param>
		/// <param name="worksheetClient">Worksheet client to interact with the worksheet.</param>
		/// <param name="cancellationToken">Request cancellation token.</param>
		void Update(SheetResult sheetRefreshResult, IWorksheetClient worksheetClient, CancellationToken cancellationToken);
	}
}
