/*
 * Builds a SheetContext that describes an adaptive sheet's current selections for the given
 * instance. It copies the version, level, account, sheet and view settings and decides the sheet
 * type. It makes a positive uncategorized level id negative and writes that back to the sheet. It
 * sets the sheet id only when the id parses as an integer.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Planning.Sheets;

namespace ElvaVio.Planning.ExcelAddIn
{
    using System.Globalization;

    public static class AdaptiveSheetContextBuilder
    {
        public static SheetContext CreateSheetContext(AdaptiveSheet sheet, Instance currentInstance)
        {
            if (sheet == null) { throw new ArgumentNullException("sheet"); }

            var context = new SheetContext();
            context.Instance = currentInstance;

            // A Planning sheet whose selected sheet is "-1" is reported as Assumption, and its
            // SheetName then comes from theSelectedAssumption; every other type passes through
            // unchanged.
            var sheetType = sheet.PlanningSheetType == APSheetType.Planning ?
                                sheet.theSelectedSheet.Equals("-1", StringComparison.OrdinalIgnoreCase) ? APSheetType.Assumption : APSheetType.Planning :
                                sheet.PlanningSheetType;
            context.Version = sheet.Version;
            context.Level = sheet.theSelectedLevel;
            context.LevelId = sheet.SelectedLevelId;
            int id;
            // If this is an uncategorized level, flip the ID so its suitable for SOAP endpoints.
            if (context.Level.EndsWith(Strings.UncategorizedLevelIdentifier, StringComparison.Ordinal) && int.TryParse(context.LevelId, out id) && id > 0)
            {
                string flippedId = (-1 * id).ToString(CultureInfo.InvariantCulture);
                Logger.WriteInformation($"Level {context.Level} found. Id switched from {context.LevelId} to {flippedId}");
                context.LevelId = flippedId;
                // Setting id on theSelectedLevel for backwards compatibility
                sheet.SelectedLevelId = flippedId;
            }
            context.AccountName = sheet.SelectedAccountName;
            context.AccountId = sheet.theSelectedAccount;
            context.SheetType = sheetType;
            context.SheetName = sheetType == APSheetType.Assumption ? sheet.theSelectedAssumption : sheet.theSelectedSheet;
            context.CurrencyDescription = sheet.grid?.currencyDesc;
            context.ViewMode = sheet.ViewByMode;
            // theSelectedSheetId is preferred, with SheetId as the fallback when it is null or
            // empty; a value that does not parse leaves SheetId unassigned.
            if (int.TryParse(!string.IsNullOrEmpty(sheet.theSelectedSheetId) ? sheet.theSelectedSheetId : sheet.SheetId, out id))
            {
                context.SheetId = id;
            }

            return context;
        }
    }
}
