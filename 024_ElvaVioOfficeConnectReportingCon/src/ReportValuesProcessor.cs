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
    public class ReportValuesProcessor : ReportProcessor<ReportValue?, ReportValueResult>
    {
        /// <summary>
        /// The same session is passed to the base class and to the request provider. It is kept
        /// here to fetch values.
        /// </summary>
        private readonly IInstanceDataAccess session;

        /// <inheritdoc/>
        protected override ReportRequestDataProvider ReportRequestProvider { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportValuesProcessor" /> class.
        /// </summary>
        /// <param name="session">Session to work within.</param>
        /// <param name="document">Document to process.</param>
        /// <param name="reportScope">The scope of this report.</param>
        /// <param name="calendarProvider">The calendar provider.</param>
        /// <param name="elementHelper">The ElementHelper to use when mapping elements.</param>
        /// <param name="bookName">The name of the document (book).</param>
        /// <param name="eventCorrelationId">The event correlation ID.</param>
        /// <param name="telemetryTracker">a mechanism for tracking telemetry items. </param>
        /// <param name="processingOptions">The processing options.</param>
        public ReportValuesProcessor(IInstanceDataAccess session, Document document, ReportScope reportScope, ICalendarProvider calendarProvider, ReportElementHelper elementHelper, string bookName, Guid eventCorrelationId, ITelemetryTracker telemetryTracker, ReportProcessingOptions processingOptions)
            :base(session, document, reportScope, calendarProvider, elementHelper, bookName, eventCorrelationId)
        {
            this.session = session;
            // The value-specific provider builds ReportValueRequest objects, which
            // GetResultCoreAsync requires.
            this.ReportRequestProvider = new ReportValueRequestDataProvider(document, session, elementHelper, eventCorrelationId, telemetryTracker, processingOptions);
        }
        
        /// <inheritdoc/>
        protected async override Task<ReportValueResult> GetResultCoreAsync(ReportRequest request,  DataAdapterOperationToken operationToken, CancellationToken cancellationToken)
        {
            // This throws when the base class passes a request that is not a value request, such
            // as one from a different provider.
            var valueRequest = ElvaVio.Common.Throw.IfNotOfType<ReportValueRequest>(request, nameof(request));
            // ConfigureAwait(false) means the continuation does not need to return to the caller's
            // context, for example the Office UI thread.
            return await this.session.GetValuesAsync(valueRequest, operationToken, cancellationToken).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        protected override ReportResultBuilder<ReportValue?, ReportValueResult> GetResultBuilder(RequestProperties requestProperties)
        {
            // Each call creates a new builder for the given request properties.
            return new ReportValueResultBuilder(requestProperties);
        }
    }
}
