using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.DocumentModel;
using System;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// A report requests data provider for value requests specifically.
    /// </summary> 
    public class ReportValueRequestDataProvider : ReportRequestDataProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportValueRequestDataProvider"/> class.
        /// </summary>
        /// <param name="document">The requests source document.</param>
        /// <param name="session">Session used for name to ID lookups.</param>
        /// <param name="elementHelper">The element helper.</param>
        /// <param name="eventCorrelationId">The event correlation ID.</param>
        /// <param name="telemetryTracker">a mechanism for tracking telemetry items. </param>
        /// <param name="processingOptions">options to alter default processing behavior for certain report functions</param>
        public ReportValueRequestDataProvider(Document document, IInstanceDataAccess session, ReportElementHelper elementHelper, Guid eventCorrelationId, ITelemetryTracker telemetryTracker, ReportProcessingOptions processingOptions)
            : base(document, session, elementHelper, eventCorrelationId, telemetryTracker, processingOptions) {}

        /// <inheritdoc/>
        protected override ReportRequest CreateRequest(Guid correlationId, SheetValueRequestData requestData)
        {
            // Requests are built only from sheet data. A null argument fails here, before
            // Sheet.Name is read.
            Throw.IfNull(requestData, nameof(requestData));

            // The request is identified by its correlation ID and sheet name. Its zero-result and
            // elements-version settings come from the sheet data.
            return new ReportValueRequest(correlationId, requestData.Sheet.Name)
            {
                IncludeZeroResults = requestData.IncludeZeroResults,
                ElementsVersion = requestData.ElementsVersion,
            };
        }
    }
}
