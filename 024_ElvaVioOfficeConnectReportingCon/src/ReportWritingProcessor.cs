using ElvaVio.Reporting.DataAdapter;
using System;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Services.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Represents the report processing.
    /// </summary>
    public class ReportWritingProcessor : ReportProcessor<CoordinateInfo, ReportCoordinateResult>
    {
        /// <summary>
        /// The session is kept to look up writable coordinates for each request.
        /// </summary>
        private readonly IInstanceDataAccess session;

        /// <inheritdoc/>
        protected override ReportRequestDataProvider ReportRequestProvider { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportWritingProcessor" /> class.
        /// </summary>
        /// <param name="session">Session to work within.</param>
        /// <param name="document">Document to process.</param>
        /// <param name="reportScope">The scope of this report.</param>
        /// <param name="calendarProvider">The calendar provider.</param>
        /// <param name="elementHelper">The ElementHelper to use when mapping elements.</param>
        /// <param name="bookName">The name of the document (book).</param>
        /// <param name="eventCorrelationId">The event correlation ID.</param>
        public ReportWritingProcessor(IInstanceDataAccess session, Document document, ReportScope reportScope, ICalendarProvider calendarProvider, ReportElementHelper elementHelper, string bookName, Guid eventCorrelationId)
            :base(session, document, reportScope, calendarProvider, elementHelper, bookName, eventCorrelationId)
        {
            this.session = session;
            // The base provider is used here with null for the final argument. The request it
            // builds is passed to the session unchanged.
            this.ReportRequestProvider = new ReportRequestDataProvider(document, session, elementHelper, eventCorrelationId, null);
        }
        
        /// <inheritdoc/>
        protected override Task<ReportCoordinateResult> GetResultCoreAsync(ReportRequest request, DataAdapterOperationToken operationToken, CancellationToken cancellationToken)
        {
            // The session call runs synchronously on the calling thread and is wrapped in a
            // completed task. The cancellation token is only passed on to the session.
            return Task.FromResult(this.session.GetWritableCoordinates(request, operationToken, cancellationToken));
        }

        /// <inheritdoc/>
        protected override ReportResultBuilder<CoordinateInfo, ReportCoordinateResult> GetResultBuilder(RequestProperties requestProperties)
        {
            // The builder collects coordinate information rather than values for the writing
            // report.
            return new ReportCoordinateResultBuilder(requestProperties);
        }
    }
}
