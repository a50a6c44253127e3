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
        EnabledOrDisabled = Enabled | Disabled,

        /// <summary>
        /// Options that narrow the identities no further here; with none of the enabled or disabled
        /// bits beside them, they select the same identities as AllEnabled.
        /// </summary>
        Include = 1 << 6,
        Dimensions = 1 << 7,
        ExcludeLookups = 1 << 8,
        ExcludeFilterOnly = 1 << 9,
        DatesMappedInCriteria = 1 << 10 | CalendarElements,
        DataOnly = 1 << 11,
        IdentitiesOfInterest = 1 << 12 | CalendarElements,
        NonCalendarIdentities = 1 << 13,
        NonCalendarIdentitiesOfInterest = 1 << 14 | StandardElements,
        LeafOnly = 1 << 15,
        Recursive = 1 << 16,
        Name = 1 << 17,
        Visible = 1 << 18,
        IncludeAll = AllEnabled | Disabled | DisabledInjected,
        IncludeDisabledElements = AllEnabled | Disabled | DisabledInjected,
        IncludeDisabledOrUnknownElements = AllEnabled | Disabled | DisabledInjected,
    }
}
