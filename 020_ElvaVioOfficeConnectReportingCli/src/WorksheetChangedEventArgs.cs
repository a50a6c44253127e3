using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Carries the range of a worksheet that was changed or recalculated.
    /// </summary>
    public class WorksheetChangedEventArgs : EventArgs
    {
        public WorksheetChangedEventArgs(IRangeClient changedRange)
        {
            ChangedRange = changedRange;
        }

        public IRangeClient ChangedRange { get; }
    }
}
