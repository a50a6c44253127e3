/*
 * Adds a settable IncludeZeroResults flag to ReportRequest, and can forward a correlation id and
 * name to the base.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter
{
    public sealed class ReportValueRequest : ReportRequest
    {
        public bool IncludeZeroResults { get; set; }

        public ReportValueRequest() { }

        public ReportValueRequest(Guid correlationId, string name) : base(correlationId, name) { }
    }
}
