using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Represents a result of the sheet processing.
    /// </summary>
    /// <typeparam name="TValue">The type of the value of the <see cref="IReportSheetResult{TValue}"/>.</typeparam>
    public class SheetProcessingResult<TValue>
    {
        /// <summary>
        /// Gets a result of the sheet reporting operation <see cref="IReportSheetResult{TValue}"/>.
        /// </summary>
        public IReportSheetResult<TValue> ReportSheetResult { get; }

        /// <summary>
        /// Gets whether the sheet processing was successful.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Gets a report request count for sheet processing.
        /// </summary>
        public int RequestCount { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetProcessingResult{TValue}"/> class.
        /// </summary>
        /// <param name="reportSheetResult">A result of the sheet reporting operation <see cref="IReportSheetResult{TValue}"/>.</param>
        /// <param name="success">Specifies whether the sheet processing was successful.</param>
        /// <param name="requestCount">Request count for sheet processing.</param>
        internal SheetProcessingResult(IReportSheetResult<TValue> reportSheetResult, bool success, int requestCount)
        {
            // Values are stored as given, with no null check. A failed result may still carry a
            // sheet result and a request count.
            this.ReportSheetResult = reportSheetResult;
            // Success is independent of RequestCount, so a zero count does not by itself imply
            // failure.
            this.Success = success;
            // Only the sheet processing that creates this result knows the count; nothing here
            // checks that it is non-negative.
            this.RequestCount = requestCount;
        }
    }
}
