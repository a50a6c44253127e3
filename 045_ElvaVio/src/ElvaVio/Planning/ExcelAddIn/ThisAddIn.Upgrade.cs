/*
 * Rewrites legacy time slot ids stored in Excel formula coordinates, as overrides of
 * LegacyCalendarUpgrader. UpgradeColumns replaces a formula's column id only when UpgradeTimeslot
 * returns a non-empty value. UpgradeRows always overwrites each row id with the result for the
 * given time position.
 */
namespace ElvaVio.Planning.ExcelAddIn
{
    using System.Collections.Generic;
    using ElvaVio.OfficeConnect.Planning.Sheets;
    using ElvaVio.OfficeConnect.Planning.Sheets.Interfaces;

    /// <summary>
    /// Legacy calendar upgrader implementation that understands Excel formula coordinates.
    /// </summary>
    public class ExcelFormulaLegacyCalendarUpgrader : LegacyCalendarUpgrader
    {
        private readonly IEnumerable<ExcelFormulaInfo> excelFormulas;

        public ExcelFormulaLegacyCalendarUpgrader(ISheet sheet, IDictionary<string, int> legacyTimeMap, IEnumerable<ExcelFormulaInfo> excelFormulas)
            : base(sheet, legacyTimeMap)
        {
            if (excelFormulas == null) { throw new System.ArgumentNullException(nameof(excelFormulas)); }
            this.excelFormulas = excelFormulas;
        }

        protected override void UpgradeColumns()
        {
            foreach (var formula in this.excelFormulas)
            {
                var newValue = this.UpgradeTimeslot(formula.Coordinate.ColumnId.Value);
                // A null or empty result leaves the existing column id unchanged.
                if (!string.IsNullOrEmpty(newValue))
                {
                    formula.Coordinate.ColumnId.Value = newValue;
                }
            }
        }

        protected override void UpgradeRows(int timePosition)
        {
            foreach (var formula in this.excelFormulas)
            {
                formula.Coordinate.RowId = this.UpgradeTimeslot(formula.Coordinate.RowId, timePosition);
            }
        }
    }
}
