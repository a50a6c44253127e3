using System;

namespace ElvaVio.Reporting.Common
{
    [Flags]
    public enum ProductFeatures
    {
        /// <summary>
        /// Each flag takes its own bit, so values combine with bitwise OR.
        /// </summary>
        None = 0,
        ReportGroups = (1 << 0),
        LabelSuppression = (1 << 1),
        ComponentDates = (1 << 2),
        EliminationElements = (1 << 3),
        Telemetry = (1 << 4),
        SetValues = (1 << 5),
        /// <summary>
        /// Update All whenever a flag is added, or the new feature is left out of All.
        /// </summary>
        All = (ReportGroups | LabelSuppression | ComponentDates | EliminationElements | Telemetry | SetValues)

    }
}
