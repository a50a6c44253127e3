/*
 * Bit flags naming product features, combined and tested with bitwise operations; All is the union
 * of every named flag.
 */
using System;

namespace ElvaVio.Reporting.Common
{
    [Flags]
    public enum ProductFeatures
    {
        None = 0,
        ReportGroups = (1 << 0),
        LabelSuppression = (1 << 1),
        ComponentDates = (1 << 2),
        EliminationElements = (1 << 3),
        Telemetry = (1 << 4),
        SetValues = (1 << 5),
        Retrieve = (1 << 6),
        /// <summary>
        /// Write-back of values: the one feature that Set Values needs.
        /// </summary>
        Write = SetValues,
        /// <summary>
        /// Bit 7 is left unassigned, so Calendar starts at bit 8 and All leaves bit 7 clear.
        /// </summary>
        Calendar = (1 << 8),
        CustomCalendar = (1 << 9),
        Variables = (1 << 10),
        DrillDown = (1 << 11),
        ShowDetails = (1 << 12),
        EffectiveDate = (1 << 13),
        ReportPlanning = (1 << 14),
        FormattingExceptions = (1 << 15),
        ReportActions = (1 << 16),
        ReportLabels = (1 << 17),
        PlanningClassification = (1 << 18),
        Dxa = (1 << 19),
        FeatureEliminationExpansion = (1 << 20),
        OfficeConnect_FindReplace_Labels = (1 << 21),
        UniqueOutsideParentName = (1 << 22),
        AliasSearchType = (1 << 23),
        ContextSearchType = (1 << 24),
        IndependentDataInstanceSearch = (1 << 25),
        InstanceId = (1 << 26),
        /// <summary>
        /// Bit 27 is the highest flag; bits 28 to 31 stay unused.
        /// </summary>
        DataSourceComments = (1 << 27),
        /// <summary>
        /// Write adds nothing here because it shares bit 5 with SetValues; the union sets bits 0 to
        /// 6 and 8 to 27, which is 0x0FFFFF7F, so it fits a signed int.
        /// </summary>
        All = (ReportGroups | LabelSuppression | ComponentDates | EliminationElements | Telemetry | SetValues
            | Retrieve | Write | Calendar | CustomCalendar | Variables | DrillDown | ShowDetails | EffectiveDate
            | ReportPlanning | FormattingExceptions | ReportActions | ReportLabels | PlanningClassification | Dxa | FeatureEliminationExpansion
            | OfficeConnect_FindReplace_Labels | UniqueOutsideParentName | AliasSearchType | ContextSearchType | IndependentDataInstanceSearch | InstanceId | DataSourceComments)

    }
}
