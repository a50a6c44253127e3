using System;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Bits combine; AllEnabled is 1|4 = 5 and EnabledOrDisabled is 1|2 = 3, so injected and plain
    /// elements are chosen separately.
    /// </summary>
    [Flags]
    public enum ReportElementFilterOptions
    {
        None = 0,
        Enabled = 1,
        Disabled = 1 << 1,
        EnabledInjected = 1 << 2,
        DisabledInjected = 1 << 3,
        CalendarElements = 1 << 4,
        StandardElements = 1 << 5,
        AllEnabled = Enabled | EnabledInjected,
        EnabledOrDisabled = Enabled | Disabled
    }
}
