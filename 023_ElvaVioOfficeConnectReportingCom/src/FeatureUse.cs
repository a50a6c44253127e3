/*
 * Lists the features whose use the add-ins can record, each with a Description label that is
 * exactly its member name. No member has an explicit value, so values come from position: the
 * first is 0 and each following member is one higher, giving 0 to 42 for the 43 members.
 */
using System.ComponentModel;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    /// <summary>
    /// Moving or inserting a member renumbers every member after it, so new members belong at the
    /// end if stored values must keep their meaning.
    /// </summary>
    public enum FeatureUse
    {
        /// <summary>
        /// Undefined is 0, the value of an unset FeatureUse field, so an unassigned feature reads
        /// as Undefined.
        /// </summary>
        [Description("Undefined")]
        Undefined,

        [Description("ApplyAndExpand")]
        ApplyAndExpand,

        [Description("Collapse")]
        Collapse,

        [Description("Expand")]
        Expand,

        [Description("ExpandAll")]
        ExpandAll,

        [Description("ExpandToLeafLevel")]
        ExpandToLeafLevel,

        /// <summary>
        /// ExpandToLevel is sixth after Undefined, so its value is 6.
        /// </summary>
        [Description("ExpandToLevel")]
        ExpandToLevel,

        [Description("KeepOnly")]
        KeepOnly,

        [Description("RemoveOnly")]
        RemoveOnly,

        [Description("CreateReportGroup")]
        CreateReportGroup,

        [Description("BreakGroup")]
        BreakGroup,

        [Description("EditGroup")]
        EditGroup,

        [Description("UpdateGroups")]
        UpdateGroups,

        [Description("UpdateGroupsInSelectedSheets")]
        UpdateGroupsInSelectedSheets,

        [Description("UpdateGroupsInSelection")]
        UpdateGroupsInSelection,

        [Description("UpdateHierarchies")]
        UpdateHierarchies,

        [Description("UpdateHierarchiesInSelectedSheets")]
        UpdateHierarchiesInSelectedSheets,

        [Description("UpdateHierarchiesInSelection")]
        UpdateHierarchiesInSelection,

        [Description("ApplyImmediateChildrenAsAGroup")]
        ApplyImmediateChildrenAsAGroup,

        [Description("ApplySelectionAsAGroup")]
        ApplySelectionAsAGroup,

        [Description("NavigateToGroup")]
        NavigateToGroup,

        /// <summary>
        /// ExpansionExceedsConfiguredLimits (21) and ExpansionLimitHit (37) are separate values
        /// despite their similar names.
        /// </summary>
        [Description("ExpansionExceedsConfiguredLimits")]
        ExpansionExceedsConfiguredLimits,

        [Description("ModifyExpansion")]
        ModifyExpansion,

        [Description("StandardExpansion")]
        StandardExpansion,

        [Description("ExcludeNoDataExpansion")]
        ExcludeNoDataExpansion,

        /// <summary>
        /// The three ExcludeNoDataExpansion variants after the base member take 25, 26 and 27.
        /// </summary>
        [Description("ExcludeNoDataExpansionWithOverridesCanceled")]
        ExcludeNoDataExpansionWithOverridesCanceled,

        [Description("ExcludeNoDataExpansionWithOverridesSwitchedToInclude")]
        ExcludeNoDataExpansionWithOverridesSwitchedToInclude,

        [Description("ExcludeNoDataExpansionWithOverridesDuringRefresh")]
        ExcludeNoDataExpansionWithOverridesDuringRefresh,

        [Description("DocumentCantBeUpgraded")]
        DocumentCantBeUpgraded,

        [Description("ShowDetailsWithNoDetailDefinition")]
        ShowDetailsWithNoDetailDefinition,

        [Description("CantFilterWithRowOverrides")]
        CantFilterWithRowOverrides,

        [Description("DocumentUpgraded")]
        DocumentUpgraded,

        [Description("DynamicExpansion")]
        DynamicExpansion,

        [Description("DynamicExpansionWithRowOverride")]
        DynamicExpansionWithRowOverride,

        [Description("EditPerformanceGroup")]
        EditPerformanceGroup,

        [Description("ExpandWithOverrideCanceled")]
        ExpandWithOverrideCanceled,

        [Description("ExpandWithOverrideConfirmed")]
        ExpandWithOverrideConfirmed,

        [Description("ExpansionLimitHit")]
        ExpansionLimitHit,

        [Description("HighlightPerformanceGroupElementsInWorkbook")]
        HighlightPerformanceGroupElementsInWorkbook,

        [Description("LegacyVersionNotSupported")]
        LegacyVersionNotSupported,

        [Description("MissingCoordinateAction")]
        MissingCoordinateAction,

        [Description("RemovePerformanceGroup")]
        RemovePerformanceGroup,

        /// <summary>
        /// StaticExpansion is the last member at 42; a member appended after it would be 43.
        /// </summary>
        [Description("StaticExpansion")]
        StaticExpansion,
    }
}
