/*
 * Holds one ReportElementResult in a read-only property and rejects null when constructed.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    internal class ReportElementResultInfo
    {
        public ReportElementResult ElementResult { get; }

        public ReportElementResultInfo(ReportElementResult result)
        {
            // Throwing here means ElementResult is never null for any constructed instance.
            ElementResult = result ?? throw new ArgumentNullException(nameof(result));
        }
    }
}
