/*
 * Declares retrieval of details, with started and completed events carrying
 * UpdatingDataStatusChangedEventArgs, progress queries per workbook client or overall, and
 * cancellation by workbook Identity.
 */
using System;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.Operations
{
	public interface IShowDetailService
	{
		event EventHandler<UpdatingDataStatusChangedEventArgs> RetrievingDetailsStarted;

		event EventHandler<UpdatingDataStatusChangedEventArgs> RetrievingDetailsCompleted;

		bool IsRetrievingDetails(IWorkbookClient workbookClient);

		bool IsRetrievingDetails();

		bool CanShowDetails();

		/// <summary>
		/// Takes no arguments and returns Task&lt;RuleResult&gt;, while CanShowDetails returns a
		/// plain bool.
		/// </summary>
		Task<RuleResult> ShowDetails();

		void CancelShowDetailsIfInProgress(ElvaVio.Common.Identity workbookIdentity);
	}
}
