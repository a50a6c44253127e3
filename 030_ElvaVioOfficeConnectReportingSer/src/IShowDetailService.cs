using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Retrieves detail information for the selected report asynchronously. Check CanShowDetails
	/// before ShowDetails; the returned RuleResult carries the outcome. RetrievingDetailsStarted is
	/// not raised when validation stops the drilldown. Retrieval in progress can be queried per
	/// workbook or overall, and can be cancelled per workbook identity.
	/// </summary>
	public interface IShowDetailService
	{
		/// <summary>
		/// This event is raised wheter a ShowDetails event was a started.  The event will not fire if the the drilldown
		///  does proceed due to validation failures.
		/// </summary>
		event EventHandler<UpdatingDataStatusChangedEventArgs> RetrievingDetailsStarted;


		/// <summary>
		/// This event is raised wheter a ShowDetails event is a completed.
		/// </summary>
		event EventHandler<UpdatingDataStatusChangedEventArgs> RetrievingDetailsCompleted;

		/// <summary>
		/// Returns true if the service is retrieving details for the specified workbook.
		/// </summary>
		/// <param name="workbookClient">Workbook client to determine if the workbook is downloading details. </param>
		bool IsRetrievingDetails(IWorkbookClient workbookClient);

		/// <summary>
		/// Returns true if the service is retrieving details is an operation is in progress.
		/// </summary>
		bool IsRetrievingDetails();
		
		/// <summary>
		/// Determines if ShowDetails can be run.
		/// </summary>
		/// <returns>true if it there are no disqalifing preconsitions for starting ShowDetails.</returns>
		bool CanShowDetails(); 
		
		/// <summary>
		/// Runs the process of retrieving detail information for the a selected report.
		/// </summary>
		/// <returns>A task to wait on the async execution of Show Detalis</returns> 
		Task<RuleResult> ShowDetails();

		/// <summary>
		/// Cancels the Show Details process if the service is in the process on doing it for the selected book.
		/// </summary>
		/// <param name="workbookIdentity">Workbook identity.</param> 
		void CancelShowDetailsIfInProgress(Identity workbookIdentity); 
	}
}
