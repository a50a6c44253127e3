using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
	/// <summary>
	/// Runs reports for a scope and returns a collection of results, each possibly for a different
	/// period. Progress is reported periodically through the given reporter. The overload taking
	/// location caches and a structure updater relies on those caches being up to date when it is
	/// called. Pass the caches from the latest structure update.
	/// </summary>
	public interface IReportResultService
	{
		/// <summary>
		/// Gets report results.
		/// </summary>
		/// <param name="reportScope">
		/// The applicable report scope.
		/// </param>
		/// <param name="progressReporter">This reports the progress for report executing periodically.</param>
		/// <param name="cancellationToken">
		/// cancellation token.
		/// </param>
		/// <returns>A collection of report results, each may be for a different period.</returns>
		/// <remarks>Note that this method requires a document model to be passed to it. This is necessary because this method does not
		/// just talk to the OfficeConnect workbook, but also to the individual cell controls.</remarks>
		IAsyncEnumerable<IReportResult> GetReportResults(ReportScope reportScope, IProgress<ProgressStatus> progressReporter, CancellationToken cancellationToken);

		/// <summary>
		/// Gets report results.
		/// </summary>
		/// <param name="reportScope">
		/// The applicable report scope.
		/// </param>
		/// <param name="progressReporter">
		/// This reports the progress for report executing periodically.
		/// </param>
		/// <param name="locationCaches">
		/// The Location caches from the structure update tasks. It is important to make sure that this is up to date when being called here.
		/// </param>
		/// <param name="reportStructureUpdater">
		/// The Report Structure Updater that should be used to update report parts. 
		/// </param>
		/// <param name="cancellationToken">
		/// cancellation token.
		/// </param>
		/// <returns>A collection of report results, each may be for a different period.</returns>
		/// <remarks>Note that this method requires a document model to be passed to it. This is necessary because this method does not
		/// just talk to the OfficeConnect workbook, but also to the individual cell controls.</remarks>
		IAsyncEnumerable<IReportResult> GetReportResults(ReportScope reportScope, IProgress<ProgressStatus> progressReporter, LocationCacheCollection locationCaches, IReportStructureUpdater reportStructureUpdater, CancellationToken cancellationToken);
	}
}
