/*
 * Bit flags for hiding zero or blank rows and columns, combined with bitwise OR. Bit value 1 is
 * unused, since the first flag is 1 << 1.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    [Flags]
    public enum ReportSuppressions
    {
        None = 0,
        ZeroRows = 1 << 1,
        ZeroColumns = 1 << 2,
        BlankRows = 1 << 3,
        BlankColumns = 1 << 4,

        /// <summary>
        /// Other names of the flags above, each the same value.
        /// </summary>
        HideRowsWithAllZeros = ZeroRows,
        HideColumnsWithAllZeros = ZeroColumns,
        HideRowsWithNoData = BlankRows,
        HideColumnsWithNoData = BlankColumns,
        /// <summary>
        /// Because several names share each bit, Enum.ToString may print any one of them.
        /// </summary>
        RowZero = ZeroRows,
        ColumnZero = ZeroColumns,
        RowNull = BlankRows,
        ColumnNull = BlankColumns
    }
}
