/*
 * Manages validation lists for planning sheets through a very hidden worksheet in the workbook.
 * Lists are found by workbook names built from the instance code, the planning sheet id and the
 * dimension key. A hashed column search picks where a list is placed. checkAdaptiveHiddenSheet
 * creates that sheet on demand, and RemoveValidationLists removes the cell validation and then the
 * sheet. The filtered-dimension lists themselves are kept on the sheet model by
 * CreateValidationRange and checked by HasExistingValidationRange.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.Planning.Client.ExcelPlanning;
using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace ElvaVio.Planning.ExcelAddIn
{
    internal static class ValidationUtil
    {
        public const string HIDDEN_SHEET = "adaptiveHiddenSheetValidation";

        private static Excel.Worksheet getHiddenSheet(Excel.Workbook wb)
        {
            return wb.getSheetByName(HIDDEN_SHEET);
        }

        public static void checkAdaptiveHiddenSheet(this Excel.Workbook activeWorkbook)
        {
            // Events are switched off so adding and renaming the sheet fires no Excel event
            // handlers, and the finally block restores the previous setting even if a step throws.
            var curEventsSetting = ExcelAddinUtilities.flipEventsOff();
            try
            {
                Excel.Worksheet hiddenSheet = getHiddenSheet(activeWorkbook);

                if (hiddenSheet == null)
                {
                    hiddenSheet = activeWorkbook.Sheets.Add();
                    hiddenSheet.Name = HIDDEN_SHEET;
                    // Very hidden keeps the sheet out of Excel's Unhide dialog.
                    hiddenSheet.Visible = Excel.XlSheetVisibility.xlSheetVeryHidden;
                }
            }
            finally
            {
                ExcelAddinUtilities.flipEventsTo(curEventsSetting);
            }
        }

        public static void RemoveValidationLists(this Excel.Workbook workbook, IEnumerable<Excel.Range> validationRanges)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }
            if (validationRanges == null)
            {
                throw new ArgumentNullException("validationRanges");
            }

            foreach (Excel.Range validationRange in validationRanges)
            {
                // Validation is removed from every given range before the hidden sheet is deleted.
                validationRange.Validation.Delete();
            }

            Excel.Worksheet hiddenSheet = getHiddenSheet(workbook);

            // A sheet can't be deleted while the workbook structure is protected, so in that case
            // the sheet is left in place.
            if (hiddenSheet != null && !workbook.ProtectStructure)
            {
                Excel.Application application = hiddenSheet.Application;
                bool displayAlerts = application.DisplayAlerts;
                // Alerts are turned off so Delete shows no confirmation prompt, and the user's
                // setting is restored in finally.
                application.DisplayAlerts = false;
                try
                {
                    hiddenSheet.Visible = Excel.XlSheetVisibility.xlSheetHidden;
                    hiddenSheet.Delete();
                }
                finally
                {
                    application.DisplayAlerts = displayAlerts;
                }
            }
        }

        private static string genValidationListKey(string instanceCode, string adaptiveSheetId, string dimensionName)
        {
            // For example, instance "A B", sheet "12" and dimension "Cost Center" give
            // "_A_B_12_Cost_Center". Spaces are replaced because Excel names can't contain them.
            string key = "_" + instanceCode + "_" + adaptiveSheetId + "_" + dimensionName;
            key = key.Replace(' ', '_');
            return key;
        }

        /// <summary>
        /// Hash the key to a cell in the range of usable columns.
        /// When there is a collision and the cell is already used by another validation list, then shift it one
        /// Move to the next column if the end of the hidden sheet is reached
        /// </summary>
        private static int hashToCleanColumn(Excel.Worksheet sheet, string key)
        {
            // This is the total number of columns on the worksheet, not the used ones.
            int max_columns = sheet.Columns.Count;
            // GetHashCode can be negative, hence Math.Abs; one is added since Excel columns start at 1.
            int hashedColumn = Math.Abs(key.GetHashCode()%max_columns) + 1;
            Excel.Range column = null;
            Excel.Range firstCell = null;
            int restarted = 0;
            while (true)
            {
                column = sheet.Columns[hashedColumn];
                firstCell = column.Cells[1, 1];
                string firstCellValue = firstCell.Value == null ? null : firstCell.Value.ToString();
                // The search stops at a column whose first cell is empty or already holds this
                // key, so the same list reuses its column. The restarted limit ends the search
                // after about three full passes when every column is taken.
                if (string.IsNullOrEmpty(firstCellValue) || firstCellValue == key || restarted > 2)
                {
                    break;
                }
                else
                {
                    // Past the last column the search wraps to column 1 and counts the wrap.
                    if (hashedColumn == max_columns)
                    {
                        hashedColumn = 1;
                        restarted++;
                    }
                    else
                    {
                        hashedColumn++;
                    }
                }
            }
            if (restarted > 2)
            {
                // A return of -1 means that no free column was found.
                return -1;
            }
            // Name exists, so clear contents.
            if (sheet.nameExists(key))
            {
                // If the name already refers to a range, that range is cleared so old list values
                // don't remain.
                Excel.Range internalCell = sheet.Range[key];
                if (internalCell != null)
                {
                    internalCell.Clear();
                }
            }
            return hashedColumn;
        }

        public static bool TryGetExistingValidationRange(Excel.Workbook workbook,
                                                         string instanceCode,
                                                         string planningSheetId, 
                                                         string validationLookupKey, 
                                                         out Excel.Name validationRangeName)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }
            // The out value is set before any return, so callers get null whenever the result is
            // false.
            validationRangeName = null;
            Excel.Worksheet hiddenSheet = getHiddenSheet(workbook);
            if (hiddenSheet == null)
            {
                // Without the hidden sheet there is nowhere to look, so the method returns false.
                return false;
            }
            string nameKey = genValidationListKey(instanceCode, planningSheetId, validationLookupKey);
            return ExcelAddinUtilities.TryGetExistingName(hiddenSheet, nameKey, out validationRangeName);
        }

        public static bool HasExistingValidationRange(ISheet sheet, string validationLookupKey)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }
            // This check looks at the sheet model's filtered dimensions, not at the hidden
            // worksheet or workbook names.
            return sheet.SheetModel.ContainsFilteredDimension(validationLookupKey);
        }

        public static bool CreateValidationRange(ISheet sheet,
            string validationLookupKey,
            IEnumerable<DimensionValue> validationList)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }
            if (String.IsNullOrEmpty(validationLookupKey))
            {
                throw new ArgumentException("Value can't be null or empty", "validationLookupKey");
            }
            if (validationList.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty", "validationList");
            }
            sheet.SheetModel.AddFilteredDimension(validationLookupKey, validationList);
            // The method either throws or returns true; it never returns false.
            return true;
        }
    }
}
