// Stand-in for an Excel worksheet (Microsoft.Office.Interop.Excel), continued: keeping the
// references of the workbook's formulas pointed at the same cells when rows or columns of the
// sheet are inserted or deleted, or the sheet is renamed, as Excel does. Excel is a host program and
// cannot run here; formulas are kept as text and are not calculated.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// In-memory <see cref="Worksheet"/>, continued.
    /// </summary>
    public partial class WorksheetClass
    {
        /// <summary>
        /// A reference in a formula: an optional sheet, then a cell or a block of cells, whole rows or
        /// whole columns.
        /// </summary>
        private static readonly Regex FormulaReference = new Regex(
            @"(?<![A-Za-z0-9_$.'!])(?<sheet>(?:'(?:[^']|'')+'|[A-Za-z_][A-Za-z0-9_.]*)!)?" +
            @"(?:(?<c1>\$?[A-Z]{1,3}\$?[0-9]{1,7})(?::(?<c2>\$?[A-Z]{1,3}\$?[0-9]{1,7}))?|(?<r1>\$?[0-9]{1,7}):(?<r2>\$?[0-9]{1,7})|(?<k1>\$?[A-Z]{1,3}):(?<k2>\$?[A-Z]{1,3}))(?![A-Za-z0-9_(!])",
            RegexOptions.CultureInvariant);

        private static readonly Regex CellParts = new Regex(@"^(?<ca>\$?)(?<c>[A-Z]{1,3})(?<ra>\$?)(?<r>[0-9]{1,7})$", RegexOptions.CultureInvariant);

        /// <summary>
        /// Moves the references to this sheet's rows (or columns) from the first one on by the count;
        /// a reference to a deleted row (or column) becomes #REF!. Only the references within the
        /// moved band (columns for rows, rows for columns) follow.
        /// </summary>
        private void MoveReferences(bool rows, int first, int count, int band1, int band2)
        {
            int Move(int number, out bool deleted)
            {
                // A negative count deletes the rows [first + count, first - 1].
                deleted = count < 0 && number >= first + count && number < first;
                return number >= first ? number + count : number;
            }

            this.RewriteFormulas((reference, onThisSheet) =>
            {
                if (!onThisSheet)
                {
                    return reference.Value;
                }

                string prefix = reference.Groups["sheet"].Value;
                if (reference.Groups["c1"].Success)
                {
                    Match start = CellParts.Match(reference.Groups["c1"].Value);
                    Match end = reference.Groups["c2"].Success ? CellParts.Match(reference.Groups["c2"].Value) : start;
                    int startNumber = rows ? Row(start) : Column(start);
                    int endNumber = rows ? Row(end) : Column(end);
                    int bandStart = rows ? Column(start) : Row(start);
                    int bandEnd = rows ? Column(end) : Row(end);
                    if (bandStart < band1 || bandEnd > band2)
                    {
                        return reference.Value;
                    }

                    int newStart = Move(startNumber, out bool startDeleted);
                    int newEnd = Move(endNumber, out bool endDeleted);
                    if (startDeleted && endDeleted)
                    {
                        return "#REF!";
                    }

                    newStart = startDeleted ? first + count : newStart;
                    newEnd = endDeleted ? first + count - 1 : newEnd;
                    string text = Cell(start, rows, newStart);
                    return prefix + (reference.Groups["c2"].Success ? text + ":" + Cell(end, rows, newEnd) : text);
                }

                bool rowReference = reference.Groups["r1"].Success;
                if (rowReference != rows || (rows ? band1 != 1 || band2 != A1Reference.MaxColumns : band1 != 1 || band2 != A1Reference.MaxRows))
                {
                    return reference.Value;
                }

                string startPart = reference.Groups[rows ? "r1" : "k1"].Value, endPart = reference.Groups[rows ? "r2" : "k2"].Value;
                int startPartNumber = Move(Number(startPart, rows), out bool startPartDeleted);
                int endPartNumber = Move(Number(endPart, rows), out bool endPartDeleted);
                if (startPartDeleted && endPartDeleted)
                {
                    return "#REF!";
                }

                startPartNumber = startPartDeleted ? first + count : startPartNumber;
                endPartNumber = endPartDeleted ? first + count - 1 : endPartNumber;
                return prefix + Part(startPart, rows, startPartNumber) + ":" + Part(endPart, rows, endPartNumber);
            });
        }

        /// <summary>
        /// Points the references to this sheet under its old name at its new name.
        /// </summary>
        private void RenameReferences(string oldName, string newName)
        {
            string newPrefix = "'" + newName.Replace("'", "''") + "'!";
            foreach (WorksheetClass sheet in this.workbook.WorksheetList)
            {
                foreach (CellData cell in sheet.CellStore.Values.Where(c => c.Formula != null))
                {
                    cell.Formula = Rewrite(cell.Formula, reference =>
                        reference.Groups["sheet"].Success && string.Equals(SheetName(reference.Groups["sheet"].Value), oldName, StringComparison.OrdinalIgnoreCase)
                            ? newPrefix + reference.Value.Substring(reference.Groups["sheet"].Length)
                            : reference.Value);
                }
            }
        }

        private void RewriteFormulas(Func<Match, bool, string> rewrite)
        {
            foreach (WorksheetClass sheet in this.workbook.WorksheetList)
            {
                foreach (CellData cell in sheet.CellStore.Values.Where(c => c.Formula != null))
                {
                    cell.Formula = Rewrite(cell.Formula, reference =>
                    {
                        bool onThisSheet = reference.Groups["sheet"].Success
                            ? string.Equals(SheetName(reference.Groups["sheet"].Value), this.Name, StringComparison.OrdinalIgnoreCase)
                            : sheet == this;
                        return rewrite(reference, onThisSheet);
                    });
                }
            }
        }

        private static string Rewrite(string formula, MatchEvaluator evaluator)
        {
            // Texts in quotes are left as they are.
            string[] parts = formula.Split('"');
            for (int i = 0; i < parts.Length; i += 2)
            {
                parts[i] = FormulaReference.Replace(parts[i], evaluator);
            }

            return string.Join("\"", parts);
        }

        private static string SheetName(string prefix)
        {
            string name = prefix.Substring(0, prefix.Length - 1);
            return name.StartsWith("'", StringComparison.Ordinal) ? name.Substring(1, name.Length - 2).Replace("''", "'") : name;
        }

        private static int Row(Match cell) => int.Parse(cell.Groups["r"].Value, CultureInfo.InvariantCulture);

        private static int Column(Match cell) => A1Reference.ColumnNumber(cell.Groups["c"].Value);

        private static string Cell(Match cell, bool rows, int number)
        {
            int row = rows ? number : Row(cell);
            int column = rows ? Column(cell) : number;
            return cell.Groups["ca"].Value + A1Reference.ColumnName(column) + cell.Groups["ra"].Value + row.ToString(CultureInfo.InvariantCulture);
        }

        private static int Number(string part, bool rows)
        {
            string text = part.TrimStart('$');
            return rows ? int.Parse(text, CultureInfo.InvariantCulture) : A1Reference.ColumnNumber(text);
        }

        private static string Part(string part, bool rows, int number)
        {
            string absolute = part.StartsWith("$", StringComparison.Ordinal) ? "$" : string.Empty;
            return absolute + (rows ? number.ToString(CultureInfo.InvariantCulture) : A1Reference.ColumnName(number));
        }
    }
}
