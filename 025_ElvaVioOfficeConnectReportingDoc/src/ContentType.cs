/*
 * Names the kinds of content a report part can hold. Many members are aliases sharing an earlier
 * member's value, so they compare equal, and a switch cannot list two aliases of one value as
 * separate cases.
 */
namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public enum ContentType
    {
        Element,
        Label,
        LabelSuppression,
        ZeroSuppression,
        NullSuppression,
        RoundingSuppression,

        /// <summary>
        /// Other names of the members above, each the same value.
        /// </summary>
        ReportElement = Element,
        ReportLabel = Label,
        SuppressedLabel = LabelSuppression,
        SuppressZero = ZeroSuppression,
        ReportSuppressZero = ZeroSuppression,
        SuppressNull = NullSuppression,
        ReportSuppressNull = NullSuppression,
        SuppressRounding = RoundingSuppression,
        ReportSuppressRounding = RoundingSuppression,
        ReportRounding = RoundingSuppression,

        /// <summary>
        /// Equals the value the next member would take anyway, and the members after it count up
        /// from here, so none collides with an alias.
        /// </summary>
        Undefined = RoundingSuppression + 1,
        ReportDefinition,
        ReportSuppressions,
        ReportMdxFormula,
        Suppression,
        LabelDefinition,
        LabelCriteria,
        LabelCriteriaElement,
        LabelCriteriaGroup,
        HierarchyPair
    }
}
