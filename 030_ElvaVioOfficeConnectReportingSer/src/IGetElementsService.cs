using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Fetches element results for a report asynchronously, keyed by workbook. Starting another
	/// request for the same workbook while one is running cancels the earlier one and raises
	/// Canceled with its data session. Automation errors from the service come through OnError, and
	/// anything not expected comes through UnexpectedError. IsGettingElements tells whether a
	/// request for the workbook is still pending.
	/// </summary>
	public interface IGetElementsService
	{
		/// <summary>
		/// This event is raised whenever an unexpected error occurs during GetElements i.e. when
		/// the service raises an automation exception that is not expected/handled. 
		/// </summary>
		event EventHandler UnexpectedError;

		/// <summary>
		/// This event is raised whenever an error occurs during GetElements i.e. the web service 
		/// raises an automation exception. 
		/// Use OnError.EventArgs to determine the exact type of exception that was raised.
		/// </summary>
		event EventHandler<GetElementsErrorEventArgs> OnError;

		/// <summary>
		/// This event is raised whenever the the service was canceled during GetElements 
		/// by the user or due to the user triggering a GetElements for the same workbook while another one was 
		/// already in progress.  Use Canceled.EventArgs to determine the data session associated with the canceled
		/// GetElements request.
		/// </summary>
		event EventHandler<GetElementsCanceledEventArgs> Canceled;

		/// <summary>
		/// Retrieves element results for the given report.
		/// </summary>
		/// <param name="workbookIdentity">Identifies the workbook for which the request was triggered</param>
		/// <param name="dataSession">Identifies the report and the criteria</param>
		/// <returns>Element Result </returns> 
		Task<ReportElementResult> GetElements(Identity workbookIdentity, DataSession dataSession);

		/// <summary>
		/// Retrieves element results for the given report.
		/// </summary>
		/// <param name="workbookIdentity">Identifies the workbook for which the request was triggered</param>
		/// <param name="dataSession">Identifies the report and the criteria</param>
		/// <param name="getElementsOption">Specifies whether it is necessary to refresh controllers as a result of this call e.g. either TabRefresh or RefreshRequired</param>
		/// <returns>Element Result </returns> 
		Task<ReportElementResult> GetElements(Identity workbookIdentity, DataSession dataSession, GetElementsOption getElementsOption); 

		/// <summary>
		/// Determines if GetElements operation are still pending for the current criteriaure specified.
		/// </summary>
		/// <param name="workbookIdentity">Identifies the workbook for which the request was triggered</param>
		bool IsGettingElements(Identity workbookIdentity);
	}
}
