/*
 * Report result whose values are nullable ReportValue; Values exposes the same collection the
 * builder fills, and RootHidden shows its items directly in the debugger.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace ElvaVio.Reporting.DataAdapter
{
    public class ReportValueResult : ReportResult<ReportValue?>
    {
        internal ReportValueResult(RequestProperties requestProperties, ReportValueCollection<ReportValue?> values)
            : base(requestProperties, values)
        {
        }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public IEnumerable<ReportValue?> Values
        {
            get { return this.Results; }
        }
    }
}
