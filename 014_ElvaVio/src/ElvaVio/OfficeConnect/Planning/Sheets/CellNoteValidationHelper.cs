namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using ElvaVio.Planning.Client;
    using Common;
    using Interfaces;
    using SheetBeans;

    /// <summary>
    /// Helper methods related to validation of cell notes.
    /// </summary>
    public static class CellNoteValidationHelper
    {
        /// <summary>
        /// Confirms that a specific cell can have a note modified or not.
        /// </summary>
        /// <param name="activeSheet">The currently active adaptive sheet.</param>
        /// <param name="cell">The cellto check.</param>
        /// <returns>True if the cell can be modified, false otherwise.</returns>
        public static bool CanModifyNote(ISheet activeSheet, CellAddress cell)
        {
            // The checks run from cheapest to most specific, and any failure means the note cannot
            // be modified.
            if (activeSheet == null || !activeSheet.IsCellInDataRange(cell))
            {
                return false;
            }

            var sheetBean = activeSheet.SheetModel;
            if (sheetBean == null)
            {
                return false;
            }

            var header = activeSheet.GetGridCellHeader(cell.Column);
            // Notes are allowed only on initial-balance, grid-cell and time-rollup columns.
            if (header == null || (header.type != Header.ColType.initialBalance && header.type != Header.ColType.gridCell && header.type != Header.ColType.timeRollup))
            {
                return false;
            }

            AccountTreeNode treeNode;

            var gridCell = activeSheet.GetGridCell(cell, out treeNode);

            // Shadow cells never take notes.
            if (gridCell?.IsShadow == true)
            {
                return false;
            }

            // A note needs a leaf node that allows cell notes. On modeled sheets, total rows are
            // refused as well.
            if (treeNode == null || treeNode.HasChild || !treeNode.CanAddCellNotes || (activeSheet.PlanningSheetType == APSheetType.Modeled && treeNode.IsTotal))
            {
                return false;
            }

            // Group rows, subtotal group rows and group total rows are refused.
            if (treeNode.groupRow || treeNode.stGroupRow || treeNode.totalForGroupRow)
            {
                return false;
            }

            var version = activeSheet.Version;
            // On non-cube sheets, actuals cells are locked unless the version is an adjustments or
            // freeform version.
            if (activeSheet.PlanningSheetType != APSheetType.Cube && version?.VersionType != VersionType.Adjustments && version?.VersionType != VersionType.Freeform && gridCell?.isActuals == true)
            {
                return false;
            }

            // Even when every cell-level check passes, the sheet-wide setting has the final say.
            return activeSheet.CanAddCellNotes;
        }
    }
}
