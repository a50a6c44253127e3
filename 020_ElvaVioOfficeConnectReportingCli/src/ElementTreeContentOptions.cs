using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    ///     Defines options for what content to include in the Element Tree.
    /// </summary>
    [Flags]
    public enum ElementTreeContentOptions
    {
        /// <summary>
        /// Flag values are powers of two so options combine with bitwise OR; None means no extra
        /// content is added and none is excluded.
        /// </summary>
        None = 0,
        /// <summary>
        ///     Exclude Context Nodes.
        /// </summary>
        ExcludeContexts = 1,
        /// <summary>
        ///     Include Date Parts member sets.
        /// </summary>
        IncludeDateParts = 2,

        /// <summary>
        ///     Whether to show RelativeTimeNode of single row/column element.
        /// </summary>
        IncludeRelativeTimeNode = 4,

        /// <summary>
        ///     Exclude element types that can only be applied to filter.
        /// </summary>
        ExcludeFilterOnlyElementTypes = 8,

        ApplyLabelsGroup = 16,

        TotalsOnly = 32,

        AddDatePart = IncludeDateParts,
        StandardTimeHierarchies = IncludeDateParts,
        AddRelativeTime = IncludeRelativeTimeNode,
        RelativeTimeOptions = IncludeRelativeTimeNode,
        ExcludeFilterOnly = ExcludeFilterOnlyElementTypes,
        AddableOnly = ExcludeFilterOnlyElementTypes
    }
}
