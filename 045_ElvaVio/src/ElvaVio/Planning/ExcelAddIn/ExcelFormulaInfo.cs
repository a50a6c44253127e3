using System;
using ElvaVio.OfficeConnect.Planning.Sheets;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Container to hold information about a formula in a cell on the sheet.
    /// Includes information about the last known value, as well as if it has recently been changed.
    /// </summary>
    public class ExcelFormulaInfo
    {
        public string Formula { get; set; }

        /// <summary>
        /// Grid value at the time the formula was captured, compared later to detect a changed
        /// result.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Set when the cell was a pending change at capture time, and updated when a change is
        /// created from it.
        /// </summary>
        public bool IsChange { get; set; }

        public PlanningSheetCoordinate Coordinate { get; set; }

        public ExcelFormulaInfo(string formula, string value, bool isChange, PlanningSheetCoordinate coordinate)
        {
            if (coordinate == null)
            {
                throw new ArgumentNullException(nameof(coordinate));
            }

            Formula = formula;
            IsChange = isChange;
            Coordinate = coordinate;
            Value = value;
        }
    }
}
