using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using System.Collections.Generic;
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Services.Client
{
    /// <summary>
    /// Represents a client that refreshes reports.
    /// </summary>
    public interface IReportRefreshClient
    {
        /// <summary>
        /// Refreshes the specified report.
        /// </summary>
        /// <param name="document">The document currently being processed.</param>
        /// <param name="scope">The report scope.</param>
        /// <param name="locationManager">The active location manager.</param>
        /// <param name="workbookInfo">Runtime information about the active workbook.</param>
        /// <returns>
        /// An enumerable that represents the refreshed reports.
        /// </returns>
        IAsyncEnumerable<IReportResult> Refresh(Document document, ReportScope scope, ILocationManagerAsync locationManager, WorkbookRuntimeInfo workbookInfo, CancellationToken cancellationToken);
    }
}
