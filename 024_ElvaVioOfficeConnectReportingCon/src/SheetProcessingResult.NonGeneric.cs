using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Provides a processing result for a sheet.
    /// </summary>
    public class SheetProcessingResult
    {
        /// <summary>
        /// Gets the report result for the sheet.
        /// </summary>
        public IReportSheetResult ReportSheetResult { get; }

        /// <summary>
        /// Gets whether the processing was successful.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Gets the amount of requests.
        /// </summary>
        public int RequestCount { get; }

        /// <summary>
        /// Constructs a processing result for a sheet.
        /// </summary>
        /// <param name="reportSheetResult">The report result for the sheet.</param>
        /// <param name="success">The processing success result.</param>
        /// <param name="requestCount">The amount of requests to process for the sheet.</param>
        internal SheetProcessingResult(IReportSheetResult reportSheetResult, bool success, int requestCount)
        {
            // Only stores the values given; the arguments are not checked, so a null report result
            // or a negative count is kept as is.
            this.ReportSheetResult = reportSheetResult;
            this.Success = success;
            this.RequestCount = requestCount;
        }
    }
}
