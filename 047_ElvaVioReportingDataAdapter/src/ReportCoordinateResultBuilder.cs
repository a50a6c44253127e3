using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Builds the result of a writable coordinates request: the <see cref="CoordinateInfo"/> of
    /// each coordinate.
    /// </summary>
    public class ReportCoordinateResultBuilder : ReportResultBuilder<CoordinateInfo, ReportCoordinateResult>
    {
        private readonly ReportValueCollection<CoordinateInfo> values;
        private readonly ReportCoordinateResult result;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportCoordinateResultBuilder"/> class.
        /// </summary>
        /// <param name="requestProperties">The properties of the request.</param>
        public ReportCoordinateResultBuilder(RequestProperties requestProperties)
        {
            this.values = new ReportValueCollection<CoordinateInfo>();
            this.result = new ReportCoordinateResult(requestProperties, this.values);
        }

        /// <inheritdoc />
        public override ReportCoordinateResult Result => this.result;

        /// <inheritdoc />
        protected override void AddValueCore(CoordinateInfo value, IEnumerable<ReportElementIdentity> elementIdentities)
        {
            this.values.Add(elementIdentities, value);
        }
    }
}
