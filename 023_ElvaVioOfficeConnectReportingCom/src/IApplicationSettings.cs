/*
 * Declares read-write options of the reporting add-ins on top of ISettingsClient: expand and
 * refresh behaviour, cell fill and font colours, task pane sizes and dock positions, and rounding
 * and message settings.
 */
using ElvaVio.Common;
using System.Drawing;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    public interface IApplicationSettings : ISettingsClient
    {
        bool AlwaysPromptForExpandOptions { get; set; }

        bool ClearDataOnSave { get; set; }

        bool DisplayZeroForNoDataDefault { get; set; }

        bool ExpandRowsBelow { get; set; }

        bool ExpandColumnsLeft { get; set; }

        bool ExcludeNoDataDescendants { get; set; }

        bool ExcludeUncategorizedOnExpand { get; set; }

        bool ExcludeEliminationOnExpand { get; set; }

        bool UpdateReportGroupsOnRefresh { get; set; }

        bool RefreshOnExpand { get; set; }

        bool UpdateExpandedElementsOnRefresh { get; set; }

        bool HideZerosAndBlanks { get; set; }

        /// <summary>
        /// The element and label fill colours are plain int values while the editable-cell and font
        /// colours are System.Drawing.Color, so the two kinds need conversion before they can be
        /// compared.
        /// </summary>
        int ElementCellsFillColor { get; set; }

        int LabelCellsFillColor { get; set; }

        /// <summary>
        /// Written fully qualified, this is the same Color type as the next two properties use
        /// through the System.Drawing import.
        /// </summary>
        System.Drawing.Color EditableCellsFillColor { get; set; }

        Color PendingChangesFontColor { get; set; }

        Color ErrorChangesFontColor { get; set; }

        int TaskPaneHeight { get; set; }

        int TaskPaneWidth { get; set; }

        int TaskPaneDockPosition { get; set; }

        int MessageTaskPaneHeight { get; set; }

        int MessageTaskPaneWidth { get; set; }

        int MessageTaskPaneDockPosition { get; set; }

        string DefaultInitialDirectory { get; set; }

        string QueryResultReplacementText { get; set; }

        int WordParagraphPaneHeight { get; set; }

        int WordParagraphPaneWidth { get; set; }

        int WordParagraphPaneDockPosition { get; set; }

        Rounding Rounding { get; set; }

        MessagesSettings MessageSettings { get; set; }
    }
}
