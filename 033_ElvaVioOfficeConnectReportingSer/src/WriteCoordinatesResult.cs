using System.Collections.Generic;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Outcome of writing cell values back to the data source, with the messages mapped to cells.
    /// </summary>
    public class WriteCoordinatesResult
    {
        public WriteCoordinatesResult(bool succeeded)
            : this(succeeded, succeeded, null)
        {
        }

        public WriteCoordinatesResult(bool succeeded, bool partiallySucceeded, IEnumerable<ReportMessage> messages)
        {
            Succeeded = succeeded;
            PartiallySucceeded = partiallySucceeded;
            Messages = messages;
        }

        public bool Succeeded { get; }

        /// <summary>
        /// True while at least one written cell had no error.
        /// </summary>
        public bool PartiallySucceeded { get; }

        public IEnumerable<ReportMessage> Messages { get; }
    }
}
