/*
 * Builds a ReportValueResult around one value collection shared with the result, so every value
 * added here shows through the result at once. Criteria that could not be evaluated get
 * ReportValue.InvalidValue stored under their identities. Axis coordinate results are forwarded to
 * the result, where a second result for the same axis id replaces the first.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public class ReportValueResultBuilder : ReportResultBuilder<ReportValue?, ReportValueResult>
    {
        private readonly ReportValueCollection<ReportValue?> values;
        private readonly ReportValueResult result;

        public ReportValueResultBuilder(RequestProperties requestProperties) {
            this.values = new ReportValueCollection<ReportValue?>();
            this.result = new ReportValueResult(requestProperties, this.values);
        }

        public override ReportValueResult Result
        {
            get { return this.result; }
        }

        public void AddValueForInvalidCriteria(IEnumerable<ReportElementIdentity> elementIdentities) {
            if (elementIdentities.IsNullOrEmpty()) throw new ArgumentException("Value can't be null or empty.", "elementIdentities");

            this.AddValueCore(ReportValue.InvalidValue, elementIdentities);
        }

        public void AddCoordinateResult(AxisCoordinateResult result)
        {
            Throw.IfNull(result, "result");

            this.Result.AddCoordinateResult(result);
        }

        protected override void AddValueCore(ReportValue? value, IEnumerable<ReportElementIdentity> elementIdentities)
        {
            if (elementIdentities.IsNullOrEmpty()) throw new ArgumentException("Value can't be null or empty.", "elementIdentities");

            // A later value for identities giving an equal key replaces the earlier one.
            this.values.Add(elementIdentities, value);
        }
    }
}
