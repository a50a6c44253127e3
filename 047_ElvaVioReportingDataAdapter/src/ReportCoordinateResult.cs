namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Stores report coordinate results.
    /// </summary>
    public class ReportCoordinateResult : ReportResult<CoordinateInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportCoordinateResult"/> class.
        /// </summary>
        /// <param name="requestProperties">The request properties.</param>
        /// <param name="results">The results.</param>
        internal ReportCoordinateResult(RequestProperties requestProperties, ReportValueCollection<CoordinateInfo> results)
            : base(requestProperties, results)
        {
        }
    }
}
