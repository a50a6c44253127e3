using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;
using ElvaVio.Planning.Client.ExcelPlanning;
using Excel = Microsoft.Office.Interop.Excel;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Attaches the lists of allowed dimension values to cells of a planning sheet: a list is kept in
    /// the sheet model under its key (see <see cref="ValidationUtil"/>), and each cell using it is
    /// recorded in the sheet's filtered dimension lookup under that key.
    /// </summary>
    public class RangeValidationHelper : IValidationListAssigner
    {
        private readonly AdaptiveSheet sheet;

        public RangeValidationHelper(AdaptiveSheet sheet, string sheetId)
        {
            this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            SheetId = sheetId;
        }

        public string SheetId { get; }

        public string GenerateValidationKey(IEnumerable<string> validationLookupKeys)
        {
            if (validationLookupKeys == null)
            {
                throw new ArgumentNullException(nameof(validationLookupKeys));
            }

            return string.Join("_", new[] { SheetId }.Concat(validationLookupKeys));
        }

        public void SetRangeValidation(CellAddress cell, string validationKey, IEnumerable<DimensionValue> validationValues)
        {
            ValidationUtil.CreateValidationRange(sheet, validationKey, validationValues);
            Assign(cell, validationKey);
        }

        public void ResetRangeValidation(CellAddress cell)
        {
            var coordinate = sheet.GetPlanningSheetCoordinate(sheet.SessionInformation, cell);
            if (coordinate != null)
            {
                sheet.RemoveFromFilteredDimensionLookup(coordinate);
            }

            ((Excel.Range)sheet.m_Sheet.Cells[cell.Row, cell.Column]).Validation.Delete();
        }

        public bool AssignExistingValidation(CellAddress cell, string validationKey)
        {
            return AssignExistingValidation(cell, validationKey, true);
        }

        /// <summary>
        /// Reuses the list kept under the key. Without allowPreviousValidationUse, a list that only
        /// this cell uses counts as not existing, so the caller builds it again.
        /// </summary>
        public bool AssignExistingValidation(CellAddress cell, string validationKey, bool allowPreviousValidationUse)
        {
            if (!ValidationUtil.HasExistingValidationRange(sheet, validationKey))
            {
                return false;
            }

            var coordinate = sheet.GetPlanningSheetCoordinate(sheet.SessionInformation, cell);
            if (!allowPreviousValidationUse
                && (!sheet.TryGetFilteredDimensionLookup(validationKey, out var users) || users.All(c => c.Equals(coordinate))))
            {
                return false;
            }

            Assign(cell, validationKey);
            return true;
        }

        private void Assign(CellAddress cell, string validationKey)
        {
            var coordinate = sheet.GetPlanningSheetCoordinate(sheet.SessionInformation, cell);
            if (coordinate != null)
            {
                sheet.AddFilteredDimensionLookup(validationKey, coordinate);
            }
        }
    }
}
