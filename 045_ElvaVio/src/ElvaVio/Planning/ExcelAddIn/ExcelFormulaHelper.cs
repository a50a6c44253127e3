/*
 * Collects the formulas in an adaptive sheet's planning data range, stores each one with its grid
 * value, whether it was a pending cell change and its planning coordinate, and later writes them
 * back or turns changed values into sheet changes. GetSheetFormulas reads them lazily, and
 * GetCopyOfExcelFormulasOnSheet takes a snapshot of them. ApplyFormulasToSheet and
 * CreateFormulaChanges use that snapshot after the sheet's contents have been replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Planning.Sheets;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.Planning.ExcelAddIn
{
    public static class ExcelFormulaHelper
    {
        public static bool HasExistingExcelFormulas(AdaptiveSheet sheet)
        {
            var dataRange = sheet?.PlanningSheetDataRange;
            // HasFormula returns true, false, or null for a mixed range, so comparing against
            // false counts a range where only some cells hold formulas as having formulas.
            return dataRange != null && !dataRange.HasFormula.Equals(false);
        }

        public static IEnumerable<ExcelFormulaInfo> GetCopyOfExcelFormulasOnSheet(ISessionInformation sessionInformation, AdaptiveSheet sheet)
        {
            // ToList runs the lazy iterator immediately, so the result reflects the sheet now
            // rather than whenever the caller enumerates it.
            return GetSheetFormulas(sessionInformation, sheet)?.ToList();
        }

        /// <summary>
        /// Nothing is read from the sheet until enumeration starts, and a missing data range or a
        /// range with no formula cells yields an empty sequence.
        /// </summary>
        public static IEnumerable<ExcelFormulaInfo> GetSheetFormulas(ISessionInformation sessionInformation, AdaptiveSheet sheet)
        {
            var dataRange = sheet?.PlanningSheetDataRange;
            if (dataRange == null)
            {
                yield break;
            }

            var formulaCells = GetFormulaCells(dataRange);
            if (formulaCells == null)
            {
                yield break;
            }

            // A set of pending cell-change coordinates lets each yielded formula record whether
            // its cell was an unsaved change.
            var changes = new HashSet<PlanningSheetCoordinate>(sheet.ChangeList
                .GetChangesCoordinates(Change.ChangeType.CELL));

            foreach (Range formulaCell in formulaCells)
            {
                // Cells whose formula evaluates to an error are not kept.
                if (formulaCell.Application.WorksheetFunction.IsError(formulaCell))
                {
                    continue;
                }
                if (!sheet.ValidatePlanningData(new ExcelPlanningCell(formulaCell), false))
                {
                    continue;
                }

                var coordinate = sheet.GetPlanningSheetCoordinate(sessionInformation,
                    new OfficeConnect.Common.CellAddress(formulaCell.Row, formulaCell.Column));

                if (coordinate == null)
                {
                    continue;
                }

                var cell = sheet.GetGridCell(coordinate.RowId, coordinate.ColumnId);
                // The stored value comes from the grid cell at the coordinate and is null when no
                // grid cell exists.
                yield return new ExcelFormulaInfo(formulaCell.Formula, cell?.value, changes.Contains(coordinate), coordinate);
            }
        }

        public static Range GetFormulaCells(Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            try
            {
                // A COM failure with this exact HRESULT is returned as null, which callers read as
                // "no formula cells"; any other COM error still propagates.
                return range.SpecialCells(XlCellType.xlCellTypeFormulas,
                    Type.Missing);
            }
            catch (System.Runtime.InteropServices.COMException ex) when (ex.HResult == unchecked((int)0x800A03EC))
            {
                return null;
            }
        }

        public static void ApplyFormulasToSheet(AdaptiveSheet sheet, IEnumerable<ExcelFormulaInfo> excelFormulas, bool discardChanges, bool changesMerged)
        {
            if (sheet == null || excelFormulas == null)
            {
                return;
            }

            // The current change coordinates are taken before any formula is written, so
            // changesMerged compares against the change list as it was on entry.
            var formulaCellChanges = new HashSet<PlanningSheetCoordinate>(sheet.ChangeList
                .GetChangesCoordinates(Change.ChangeType.CELL));

            sheet.SessionInformation.ExecuteWithoutCalculate(() =>
            {
                sheet.SessionInformation.ExecuteAction(() =>
                {
                    foreach (var formulaInfo in excelFormulas)
                    {
                        if (discardChanges && formulaInfo.IsChange)
                        {
                            continue;
                        }

                        var coordinate = formulaInfo.Coordinate;
                        Range cell = sheet.GetExcelCell(coordinate);

                        if (cell == null)
                        {
                            continue;
                        }
                        // When changes were merged, a formula recorded as a change is restored
                        // only if its coordinate is still a pending change.
                        if (changesMerged && (formulaInfo.IsChange && !formulaCellChanges.Contains(coordinate)))
                        {
                            continue;
                        }
                        // Read-only cells keep their current content.
                        if (!sheet.IsCellReadOnly(new OfficeConnect.Common.CellAddress(cell.Row, cell.Column)))
                        {
                            cell.Formula = formulaInfo.Formula;
                        }
                    }
                });
            });
        }

        /// <summary>
        /// A formula whose recorded value differs from the grid cell's current value becomes a
        /// sheet change, and its IsChange flag is updated. Example: Value "10", grid now "12",
        /// IsChange false: AddChange is called and IsChange becomes true.
        /// </summary>
        public static void CreateFormulaChanges(AdaptiveSheet sheet, ISessionInformation session, IEnumerable<ExcelFormulaInfo> excelFormulas, bool ignoreChanges)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }
            if (excelFormulas == null)
            {
                throw new ArgumentNullException(nameof(excelFormulas));
            }

            var changeController = sheet.SheetChangeController;

            foreach (var formulaInfo in excelFormulas)
            {
                var gridCell = sheet.GetGridCell(formulaInfo.Coordinate.RowId, formulaInfo.Coordinate.ColumnId);

                if (gridCell == null || gridCell.value.Equals(formulaInfo.Value))
                {
                    continue;
                }

                // With ignoreChanges set, a formula already flagged as a change gets no new change
                // and has its flag cleared.
                if (!ignoreChanges || !formulaInfo.IsChange)
                {
                    changeController.AddChange(new ExcelPlanningCell(sheet.GetExcelCell(formulaInfo.Coordinate)), true);
                    formulaInfo.IsChange = true;
                }
                else
                {
                    formulaInfo.IsChange = false;
                }
            }
        }
    }
}
