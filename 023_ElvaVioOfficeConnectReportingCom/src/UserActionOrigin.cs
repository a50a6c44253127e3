/*
 * Names where a user action was started, such as a context menu, the ribbon, a macro or a dialog,
 * each labelled with its own member name.
 */
using System.ComponentModel;

namespace ElvaVio.OfficeConnect.Reporting.Common
{
    public enum UserActionOrigin
    {
        /// <summary>
        /// Members have no explicit values, so Unknown is 0 and the default, and
        /// ManageGroupsDialog, the last, is 10.
        /// </summary>
        [Description("Unknown")]
        Unknown,

        [Description("CellContextMenu")]
        CellContextMenu,

        [Description("ColumnContextMenu")]
        ColumnContextMenu,

        [Description("DebugMenu")]
        DebugMenu,

        [Description("ElementTreeContextMenu")]
        ElementTreeContextMenu,

        [Description("Ribbon")]
        Ribbon,

        [Description("RowContextMenu")]
        RowContextMenu,

        [Description("ManageGroups")]
        ManageGroups,

        [Description("Test")]
        Test,

        [Description("Macro")]
        Macro,

        [Description("ManageGroupsDialog")]
        ManageGroupsDialog,
    }
}
