using System;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Bit 0 is unused, so ZeroRows is 2; keep stored values fixed.
    /// </summary>
    [Flags]
    public enum ReportSuppressions
    {
        None = 0,
        ZeroRows = 1 << 1,
        ZeroColumns = 1 << 2,
        BlankRows = 1 << 3,
        BlankColumns = 1 << 4
    }
}
