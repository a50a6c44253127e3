// Part of the in-memory stand-in for Excel (Microsoft.Office.Interop.Excel), a host program that
// cannot run here: the evaluation of a formula by Worksheet.Evaluate. There is no calculation
// engine; this evaluator knows references, numbers, texts and the lookup functions the code asks
// Excel to evaluate: INDEX, MATCH (exact match) and FORMULATEXT.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Evaluates a formula on a worksheet.
    /// </summary>
    internal sealed class FormulaEvaluator
    {
        /// <summary>
        /// The error code Excel gives for #N/A.
        /// </summary>
        internal const int ErrorNotAvailable = -2146826246;

        /// <summary>
        /// The error code Excel gives for #VALUE!.
        /// </summary>
        internal const int ErrorValue = -2146826273;

        /// <summary>
        /// The error code Excel gives for #REF!.
        /// </summary>
        internal const int ErrorReference = -2146826265;

        private readonly WorksheetClass sheet;
        private string text;
        private int position;

        internal FormulaEvaluator(WorksheetClass sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>
        /// Evaluates the formula: a reference to one cell gives the cell's value, an error gives its
        /// error code.
        /// </summary>
        internal object Evaluate(string formula)
        {
            this.text = (formula ?? string.Empty).Trim();
            this.position = this.text.StartsWith("=", StringComparison.Ordinal) ? 1 : 0;
            try
            {
                object result = this.ParseExpression();
                this.SkipSpaces();
                // Text left over after the first operand gives #VALUE! here, because the stub
                // parses no operators. For 1+2, ParseNumber stops at '+' with position 1 of 3,
                // where Excel would give 3.
                if (this.position != this.text.Length)
                {
                    return ErrorValue;
                }

                return ToValue(result);
            }
            catch (EvaluationException e)
            {
                return e.ErrorCode;
            }
        }

        private static object ToValue(object result)
        {
            switch (result)
            {
                case RangeClass range when range.Count == 1:
                    return CellValue(range.Worksheet, range.Row, range.Column);
                case RangeClass range:
                    return range.Value2;
                case object[] array:
                    return array.Length == 0 ? null : ToValue(array[0]);
                default:
                    return result;
            }
        }

        private static object CellValue(WorksheetClass sheet, int row, int column)
        {
            return sheet.GetCell(row, column)?.Value;
        }

        /// <summary>
        /// Gets the items of a range (by rows) or an array.
        /// </summary>
        private static List<object> Items(object value)
        {
            switch (value)
            {
                case RangeClass range:
                    RangeArea area = range.Areas[0];
                    var cells = new List<object>();
                    for (int row = area.Row1; row <= area.Row2; row++)
                    {
                        for (int column = area.Column1; column <= area.Column2; column++)
                        {
                            cells.Add(range.Worksheet.Cell(row, column));
                        }
                    }

                    return cells;
                case object[] array:
                    return array.ToList();
                default:
                    return new List<object> { value };
            }
        }

        private static bool AreEqual(object first, object second)
        {
            // A text and a number count as equal when their text forms match, so MATCH of "1"
            // finds the number 1 here. Excel's exact MATCH keeps the types apart and gives #N/A.
            if (first is string || second is string)
            {
                return string.Equals(Convert.ToString(first, CultureInfo.InvariantCulture), Convert.ToString(second, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            }

            if (first == null || second == null)
            {
                return false;
            }

            try
            {
                return Convert.ToDouble(first, CultureInfo.InvariantCulture) == Convert.ToDouble(second, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        private object ParseExpression()
        {
            this.SkipSpaces();
            if (this.position >= this.text.Length)
            {
                throw new EvaluationException(ErrorValue);
            }

            char current = this.text[this.position];
            if (current == '"')
            {
                return this.ParseText();
            }

            if (char.IsDigit(current) || current == '-' || current == '.')
            {
                return this.ParseNumber();
            }

            int start = this.position;
            while (this.position < this.text.Length && (char.IsLetter(this.text[this.position]) || (this.position > start && char.IsDigit(this.text[this.position]))))
            {
                this.position++;
            }

            this.SkipSpaces();
            if (this.position < this.text.Length && this.text[this.position] == '(' && this.position > start)
            {
                string name = this.text.Substring(start, this.position - start).Trim().ToUpperInvariant();
                this.position++;
                List<object> arguments = this.ParseArguments();
                return this.Call(name, arguments);
            }

            this.position = start;
            return this.ParseReference();
        }

        private List<object> ParseArguments()
        {
            var arguments = new List<object>();
            this.SkipSpaces();
            if (this.position < this.text.Length && this.text[this.position] == ')')
            {
                this.position++;
                return arguments;
            }

            while (true)
            {
                arguments.Add(this.ParseExpression());
                this.SkipSpaces();
                if (this.position >= this.text.Length)
                {
                    throw new EvaluationException(ErrorValue);
                }

                char separator = this.text[this.position++];
                if (separator == ')')
                {
                    return arguments;
                }

                if (separator != ',')
                {
                    throw new EvaluationException(ErrorValue);
                }
            }
        }

        private object Call(string name, List<object> arguments)
        {
            switch (name)
            {
                case "FORMULATEXT" when arguments.Count == 1:
                    return this.FormulaText(arguments[0]);
                case "INDEX" when arguments.Count == 2 || arguments.Count == 3:
                    return Index(arguments[0], ToNumber(arguments[1]), arguments.Count == 3 ? ToNumber(arguments[2]) : 1);
                case "MATCH" when arguments.Count == 2 || arguments.Count == 3:
                    // The third argument is parsed but ignored, so MATCH always matches exactly
                    // here. In Excel, an omitted match type or 1 finds the largest value not above
                    // the lookup value, and -1 finds the smallest value not below it.
                    return Match(ToValue(arguments[0]), arguments[1]);
                // Any other function, or one of these with another argument count, gives #VALUE!
                // here, where Excel would evaluate functions such as SUM.
                default:
                    throw new EvaluationException(ErrorValue);
            }
        }

        private object FormulaText(object argument)
        {
            if (argument is RangeClass range && range.Count > 1)
            {
                // Over several cells FORMULATEXT gives one result a cell, errors included.
                return Items(range).Select(c => this.FormulaTextOfCell((RangeClass)c)).ToArray();
            }

            object result = argument is RangeClass cell ? this.FormulaTextOfCell(cell) : null;
            if (result is int error)
            {
                throw new EvaluationException(error);
            }

            return result ?? throw new EvaluationException(ErrorNotAvailable);
        }

        private object FormulaTextOfCell(RangeClass cell)
        {
            return cell.Worksheet.GetCell(cell.Row, cell.Column)?.Formula ?? (object)ErrorNotAvailable;
        }

        private static object Index(object source, int row, int column)
        {
            if (source is RangeClass range)
            {
                RangeArea area = range.Areas[0];
                // A row or column of 0 gives #REF! here, where Excel's INDEX returns the whole
                // column or row of the range.
                if (row < 1 || column < 1 || row > area.RowCount || column > area.ColumnCount)
                {
                    throw new EvaluationException(ErrorReference);
                }

                return range.Worksheet.Cell(area.Row1 + row - 1, area.Column1 + column - 1);
            }

            List<object> items = Items(source);
            if (column != 1 || row < 1 || row > items.Count)
            {
                throw new EvaluationException(ErrorReference);
            }

            return items[row - 1];
        }

        private static object Match(object value, object source)
        {
            List<object> items = Items(source);

            // With an exact match, a text may hold the wildcards * and ? (~ takes their meaning away).
            System.Text.RegularExpressions.Regex pattern = value is string text && text.IndexOfAny(new[] { '*', '?' }) >= 0
                ? new System.Text.RegularExpressions.Regex("^" + WildcardPattern(text) + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)
                : null;
            for (int index = 0; index < items.Count; index++)
            {
                object item = ToValue(items[index]);
                if (pattern != null ? item is string itemText && pattern.IsMatch(itemText) : AreEqual(value, item))
                {
                    return (double)(index + 1);
                }
            }

            throw new EvaluationException(ErrorNotAvailable);
        }

        private static string WildcardPattern(string text)
        {
            var builder = new System.Text.StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char current = text[i];
                if (current == '~' && i + 1 < text.Length)
                {
                    builder.Append(System.Text.RegularExpressions.Regex.Escape(text[++i].ToString()));
                }
                else if (current == '*')
                {
                    builder.Append(".*");
                }
                else if (current == '?')
                {
                    builder.Append('.');
                }
                else
                {
                    builder.Append(System.Text.RegularExpressions.Regex.Escape(current.ToString()));
                }
            }

            return builder.ToString();
        }

        private static int ToNumber(object value)
        {
            object number = ToValue(value);
            if (number is int error && error < 0)
            {
                throw new EvaluationException(error);
            }

            try
            {
                return Convert.ToInt32(number, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException)
            {
                throw new EvaluationException(ErrorValue);
            }
        }

        private object ParseText()
        {
            var builder = new System.Text.StringBuilder();
            this.position++;
            while (this.position < this.text.Length)
            {
                char current = this.text[this.position++];
                if (current == '"')
                {
                    if (this.position < this.text.Length && this.text[this.position] == '"')
                    {
                        builder.Append('"');
                        this.position++;
                        continue;
                    }

                    return builder.ToString();
                }

                builder.Append(current);
            }

            throw new EvaluationException(ErrorValue);
        }

        private object ParseNumber()
        {
            int start = this.position;
            this.position++;
            while (this.position < this.text.Length && (char.IsDigit(this.text[this.position]) || this.text[this.position] == '.'))
            {
                this.position++;
            }

            return double.Parse(this.text.Substring(start, this.position - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private object ParseReference()
        {
            int start = this.position;
            bool quoted = false;
            while (this.position < this.text.Length)
            {
                char current = this.text[this.position];
                if (current == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && (current == ',' || current == ')' || char.IsWhiteSpace(current)))
                {
                    break;
                }

                this.position++;
            }

            string reference = this.text.Substring(start, this.position - start);
            if (reference.Length == 0)
            {
                throw new EvaluationException(ErrorValue);
            }

            WorksheetClass target = this.sheet;
            int bang = reference.LastIndexOf('!');
            if (bang >= 0)
            {
                string sheetName = reference.Substring(0, bang).Trim('\'');
                var workbook = (WorkbookClass)this.sheet.Parent;
                target = workbook.WorksheetList.FirstOrDefault(w => string.Equals(w.Name, sheetName, StringComparison.OrdinalIgnoreCase))
                    ?? throw new EvaluationException(ErrorReference);
                reference = reference.Substring(bang + 1);
            }

            try
            {
                return new RangeClass(target, A1Reference.Parse(reference, null), RangeKind.Cells);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                throw new EvaluationException(ErrorValue);
            }
        }

        private void SkipSpaces()
        {
            while (this.position < this.text.Length && char.IsWhiteSpace(this.text[this.position]))
            {
                this.position++;
            }
        }

        /// <summary>
        /// An error value that ends the evaluation.
        /// </summary>
        private sealed class EvaluationException : Exception
        {
            public EvaluationException(int errorCode)
            {
                this.ErrorCode = errorCode;
            }

            public int ErrorCode { get; }
        }
    }
}
