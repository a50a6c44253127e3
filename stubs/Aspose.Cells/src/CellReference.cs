// Part of the stand-in for the paid spreadsheet library Aspose.Cells, which is never used here:
// reads A1 references ("B2", "$A$1:$C$5", "$2:$4", "A:C"), optionally after a sheet name
// ("Sheet1!$A$1", "'My sheet'!A1:B2").
using System.Text.RegularExpressions;

namespace Aspose.Cells
{
    /// <summary>
    /// Reads A1 references.
    /// </summary>
    internal static class CellReference
    {
        /// <summary>The number of rows of a worksheet of the xlsx format.</summary>
        public const int MaxRows = 1048576;

        /// <summary>The number of columns of a worksheet of the xlsx format.</summary>
        public const int MaxColumns = 16384;

        private static readonly Regex Part = new Regex(@"^\$?(?<column>[A-Za-z]{1,3})?\$?(?<row>[0-9]{1,7})?$");

        /// <summary>
        /// Splits a reference into its sheet name (or <c>null</c>) and its area.
        /// </summary>
        public static bool TryParse(string reference, out string sheetName, out CellArea area)
        {
            sheetName = null;
            area = default(CellArea);
            if (string.IsNullOrWhiteSpace(reference))
            {
                return false;
            }

            reference = reference.Trim();
            int bang = reference.LastIndexOf('!');
            if (bang >= 0)
            {
                sheetName = reference.Substring(0, bang);
                if (sheetName.Length >= 2 && sheetName[0] == '\'' && sheetName[sheetName.Length - 1] == '\'')
                {
                    sheetName = sheetName.Substring(1, sheetName.Length - 2).Replace("''", "'");
                }

                reference = reference.Substring(bang + 1);
            }

            return TryParse(reference, out area);
        }

        /// <summary>
        /// Reads a reference without a sheet name.
        /// </summary>
        public static bool TryParse(string reference, out CellArea area)
        {
            area = default(CellArea);
            if (string.IsNullOrEmpty(reference))
            {
                return false;
            }

            string[] parts = reference.Split(':');
            if (parts.Length > 2 || !TryParsePart(parts[0], out int? row1, out int? column1))
            {
                return false;
            }

            int? row2 = row1, column2 = column1;
            if (parts.Length == 2 && !TryParsePart(parts[1], out row2, out column2))
            {
                return false;
            }

            // A whole-row reference has no columns, a whole-column one no rows; both ends must agree.
            if ((row1 == null) != (row2 == null) || (column1 == null) != (column2 == null) || (row1 == null && column1 == null))
            {
                return false;
            }

            int firstRow = row1 ?? 0, lastRow = row2 ?? MaxRows - 1;
            int firstColumn = column1 ?? 0, lastColumn = column2 ?? MaxColumns - 1;
            if (parts.Length == 1 && (row1 == null || column1 == null))
            {
                return false;
            }

            area = new CellArea(System.Math.Min(firstRow, lastRow), System.Math.Min(firstColumn, lastColumn), System.Math.Abs(lastRow - firstRow) + 1, System.Math.Abs(lastColumn - firstColumn) + 1);
            return true;
        }

        private static bool TryParsePart(string part, out int? row, out int? column)
        {
            row = null;
            column = null;
            Match match = Part.Match(part);
            if (!match.Success || part.Length == 0)
            {
                return false;
            }

            if (match.Groups["row"].Success)
            {
                row = int.Parse(match.Groups["row"].Value, System.Globalization.CultureInfo.InvariantCulture) - 1;
            }

            if (match.Groups["column"].Success)
            {
                int number = 0;
                foreach (char c in match.Groups["column"].Value.ToUpperInvariant())
                {
                    number = (number * 26) + (c - 'A' + 1);
                }

                column = number - 1;
            }

            return row != null || column != null;
        }
    }
}
