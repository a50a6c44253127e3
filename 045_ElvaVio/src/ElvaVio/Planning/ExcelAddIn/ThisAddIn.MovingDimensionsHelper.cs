/*
 * Provides a shared record of sheets with pending calculation changes, and a helper that applies
 * cube-view axis edits to the active planning sheet. ChangedSheetsManager guards one static
 * HashSet with a lock and returns snapshot copies, so callers can enumerate while other threads
 * add or remove sheets. PlanningCubeSheetHelper resolves dimension display names to ids through
 * the active sheet's map and then changes its CubeViewState. After an add, remove or horizontal
 * change it queries the grid again through SheetQuery. Moving a dimension instead marks the sheet
 * DimensionsChanged and recolors the data range, with no query. Pivot and reset first require an
 * online session and the user's consent to overwrite.
 */
namespace ElvaVio.Planning.ExcelAddIn
{
    using Microsoft.Office.Interop.Excel;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
    using System.Xml.Serialization;
    using ElvaVio.Common;

    public static class ChangedSheetsManager
    {
        public static IEnumerable<ISheet> SheetsWithCalculationChanges
        {
            get
            {
                IEnumerable<ISheet> sheets;
                lock (lockObj)
                {
                    // ToList copies the set inside the lock, so the returned sequence does not
                    // change when sheets are added or removed later.
                    sheets = sheetsWithCalculationChanges.Value.ToList();
                }
                return sheets;
            }
        }

        public static void AddCalculatedSheet(ISheet sheet)
        {
            lock (lockObj)
            {
                // The HashSet ignores a sheet that is already present, and removing a sheet that
                // is absent does nothing.
                sheetsWithCalculationChanges.Value.Add(sheet);
            }
        }

        public static void RemoveCalculatedSheet(ISheet sheet)
        {
            lock (lockObj)
            {
                sheetsWithCalculationChanges.Value.Remove(sheet);
            }
        }

        private static Lazy<HashSet<ISheet>> sheetsWithCalculationChanges = new Lazy<HashSet<ISheet>>(() => { return new HashSet<ISheet>(); });
        private static readonly object lockObj = new object();
    }

    public class PlanningCubeSheetHelper : ICubeSheetHelper
    {
        private ThisAddIn thisAddin;
        public bool ContainsSheetChanges
        {
            // This reads whichever sheet is active on the add-in at call time, not a sheet
            // captured at construction.
            get { return thisAddin.activeSheet.ChangeList.HasChanges; }
        }

        public PlanningCubeSheetHelper(ThisAddIn thisAddin)
        {
            this.thisAddin = thisAddin ?? throw new ArgumentNullException("thisAddin");
        }

        public void PivotAxes()
        {
            if (!thisAddin.IsOnlineSessionOK() || !CanModifyCubeSheetState()) { return; }

            thisAddin.OnPivotButtonClick();
        }

        public void ResetToDefaultState()
        {
            if (!thisAddin.IsOnlineSessionOK() || !CanModifyCubeSheetState()) { return; }

            thisAddin.OnResetToDefaultButtonClick();
        }

        public bool CanModifyCubeSheetState()
        {
            // The && short-circuits, so the override prompt is shown only when the sheet can be
            // overwritten; a false from either check blocks pivot and reset.
            return thisAddin.CanOverwriteCurrentSheet() && thisAddin.ShowOverridePrompt();
        }


        // Moving the dimension actually modifies model state for this Excel sheet.
        // That means added to ChangeList for SheetChanges and Sheet marked as DimensionsChanged. The commit structures need it.
        // Side effect is that at save time the sheet gets saved as behaving like a grid with changes.
        public void RemoveVerticalDimension(string dimensionName)
        {
            var dimensionId = GetDimensionIdFromName(dimensionName);
            // The query runs again only when CubeViewState reports that the removal changed
            // something.
            if (thisAddin.activeSheet.CubeViewState.RemoveVerticalDimension(dimensionId))
            {
                SheetQuery();
            }
        }
        public void AddVerticalDimension(string dimensionName)
        {
            var dimensionId = GetDimensionIdFromName(dimensionName);

            if (thisAddin.activeSheet.CubeViewState.AddVerticalDimensions(dimensionId))
            {
                SheetQuery();
            }
        }

        public void SetHorizontalDimension(string dimensionName)
        {
            // Unlike add and remove, this assigns and queries without checking any result.
            thisAddin.activeSheet.CubeViewState.HorizontalAxisDimension = GetDimensionIdFromName(dimensionName);
            SheetQuery();
        }

        // We are treating this as a modification of CubeViewState.
        // That adds the sheet to the ChangeList (SheetChanges) thus affecting commits.
        // It also adds it to the model as DimensionsChanged so that SaveSheet can run properly.
        public void MoveVerticalDimensions(string dimensionName, MoveDirection direction)
        {
            var dimensionId = GetDimensionIdFromName(dimensionName);
            thisAddin.activeSheet.CubeViewState.MoveVerticalDimensions(dimensionId, direction == MoveDirection.Up);
            thisAddin.activeSheet.DimensionsChanged = true;
            // Unlike the other edits, no query runs here; the data range, accounts included, is
            // painted with the locked cell style's interior color.
            Range dataRange = ExcelAddinUtilities.GetAdaptiveDataRangeWithAccounts(thisAddin.activeSheet.m_Sheet);
            Styles lockedStyles = Styles.getLockedCellStyle();
            dataRange.Interior.Color = lockedStyles.interiorColor;
        }

        private string GetDimensionIdFromName(string name)
        {
            string dimensionId;
            // A name missing from CubeDimensionNameToId yields null instead of throwing.
            if (!(thisAddin.activeSheet.CubeDimensionNameToId.TryGetValue(name, out dimensionId)))
            {
                return null;
            }

            return dimensionId;
        }

        private bool SheetQuery()
        {
            bool selectionsComplete = thisAddin.m_ribbon.getViewModel().SelectionsComplete();
            bool isOnlineSessionOK = thisAddin.IsOnlineSessionOK();
            // The query runs only when the ribbon's selections are complete and the session is
            // online; doQuery is called with all three flags false, and the ribbon face is
            // refreshed afterwards. The returned flag reports whether the query ran, and the
            // callers here ignore it.
            if (selectionsComplete & isOnlineSessionOK)
            {
                thisAddin.doQuery(false, false, false);
                thisAddin.m_ribbon.refreshRibbonFace();
            }
            return selectionsComplete & isOnlineSessionOK;
        }
    }
}
