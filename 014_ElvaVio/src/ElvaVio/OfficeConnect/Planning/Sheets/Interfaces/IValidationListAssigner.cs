namespace ElvaVio.OfficeConnect.Planning.Sheets.Interfaces
{
    using System.Collections.Generic;

    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.Planning.Client.ExcelPlanning;

    /// <summary>
    /// Contract for attaching dropdown validation lists to cells of one sheet, identified by
    /// SheetId. A key from GenerateValidationKey names a list, so a later AssignExistingValidation
    /// with the same key can reuse the list that SetRangeValidation set up instead of building it
    /// again. The return value of AssignExistingValidation reports whether that reuse succeeded, so
    /// a caller can fall back to SetRangeValidation when it returns false. ResetRangeValidation
    /// removes a cell's list, which is needed before the cell is left without a dropdown.
    /// </summary>
    public interface IValidationListAssigner
    {
        /// <summary>
        /// Gets the id of the sheet.
        /// </summary>
        string SheetId { get; }

        /// <summary>
        /// Function that generates a key for validation based on the key lookups given.
        /// </summary>
        /// <param name="validationLookupKeys">The data used to generate a validation key.</param>
        /// <returns>A validation key.</returns>
        string GenerateValidationKey(IEnumerable<string> validationLookupKeys);

        /// <summary>
        /// Sets the range validation settings for a cell.
        /// </summary>
        /// <param name="cell">The cell in which to set validation.</param>
        /// <param name="validationKey">The validation key.</param>
        /// <param name="validationValues">The validation values.</param>
        void SetRangeValidation(CellAddress cell, string validationKey, IEnumerable<DimensionValue> validationValues);

        /// <summary>
        /// Resets the validation range that has been set to the cell.
        /// </summary>
        /// <param name="cell">The cell to reset.</param>
        void ResetRangeValidation(CellAddress cell);

        /// <summary>
        /// Tries to assign an existing validation for a cell.
        /// </summary>
        /// <param name="cell">The cell in which to set validation.</param>
        /// <param name="validationKey">The validation key.</param>
        /// <returns>Whether the assignment succeeded.</returns>
        bool AssignExistingValidation(CellAddress cell, string validationKey);

        /// <summary>
        /// Tries to assign an existing validation for a cell.
        /// </summary>
        /// <param name="cell">The cell in which to set validation.</param>
        /// <param name="validationKey">The validation key.</param>
        /// <param name="allowPreviousValidationUse">Whether or not to allow usage of the previous validation.</param>
        /// <returns>Whether the assignment succeeded.</returns>
        bool AssignExistingValidation(CellAddress cell, string validationKey, bool allowPreviousValidationUse);
    }
}
