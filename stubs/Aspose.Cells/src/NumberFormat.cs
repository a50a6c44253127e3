// Part of the stand-in for the paid spreadsheet library Aspose.Cells, which is never used here:
// formats a cell value with its Excel number format code, through the .NET custom format strings
// (numbers) and date format strings (dates), in the current culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Aspose.Cells
{
    /// <summary>
    /// Formats cell values with Excel number format codes.
    /// </summary>
    internal static class NumberFormat
    {
        private static readonly Dictionary<uint, string> BuiltInFormats = new Dictionary<uint, string>
        {
            [0] = "General",
            [1] = "0",
            [2] = "0.00",
            [3] = "#,##0",
            [4] = "#,##0.00",
            [9] = "0%",
            [10] = "0.00%",
            [11] = "0.00E+00",
            [12] = "# ?/?",
            [13] = "# ??/??",
            [14] = "m/d/yyyy",
            [15] = "d-mmm-yy",
            [16] = "d-mmm",
            [17] = "mmm-yy",
            [18] = "h:mm AM/PM",
            [19] = "h:mm:ss AM/PM",
            [20] = "h:mm",
            [21] = "h:mm:ss",
            [22] = "m/d/yyyy h:mm",
            [37] = "#,##0 ;(#,##0)",
            [38] = "#,##0 ;[Red](#,##0)",
            [39] = "#,##0.00;(#,##0.00)",
            [40] = "#,##0.00;[Red](#,##0.00)",
            [45] = "mm:ss",
            [46] = "[h]:mm:ss",
            [47] = "mmss.0",
            [48] = "##0.0E+0",
            [49] = "@",
        };

        /// <summary>
        /// Gets the code of a built-in number format.
        /// </summary>
        public static string BuiltIn(uint id)
        {
            return BuiltInFormats.TryGetValue(id, out string code) ? code : "General";
        }

        /// <summary>
        /// Formats a value: a text as it is, a boolean as TRUE or FALSE, a number with the format code.
        /// </summary>
        public static string Format(object value, string code)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case bool flag:
                    return flag ? "TRUE" : "FALSE";
                case double number:
                    return FormatNumber(number, code);
                default:
                    return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        private static string FormatNumber(double number, string code)
        {
            if (string.IsNullOrEmpty(code) || code.Equals("General", StringComparison.OrdinalIgnoreCase) || code == "@")
            {
                return General(number);
            }

            try
            {
                string netFormat = ToNetFormat(code, out bool isDate);
                if (isDate)
                {
                    return DateTime.FromOADate(number).ToString(netFormat, CultureInfo.CurrentCulture);
                }

                return number.ToString(netFormat, CultureInfo.CurrentCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
            {
                return General(number);
            }
        }

        private static string General(double number)
        {
            return number.ToString("G15", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Converts an Excel format code into a .NET format string.
        /// </summary>
        private static string ToNetFormat(string code, out bool isDate)
        {
            // The text section (the fourth) has no .NET equivalent.
            string[] sections = SplitSections(code);
            if (sections.Length > 3)
            {
                code = string.Join(";", sections, 0, 3);
            }

            var result = new StringBuilder();
            isDate = false;
            bool hasDigitPlaceholder = false;
            for (int i = 0; i < code.Length; i++)
            {
                char c = code[i];
                switch (c)
                {
                    case '"':
                        int close = code.IndexOf('"', i + 1);
                        close = close < 0 ? code.Length - 1 : close;
                        result.Append(code, i, close - i + 1);
                        i = close;
                        break;
                    case '\\':
                        if (i + 1 < code.Length)
                        {
                            result.Append('\\').Append(code[++i]);
                        }

                        break;
                    case '[':
                        // [Red], [$-409] are dropped; a currency [$€-407] keeps its symbol.
                        int end = code.IndexOf(']', i);
                        end = end < 0 ? code.Length - 1 : end;
                        // Elapsed-time brackets such as [h] in "[h]:mm:ss" are dropped here too,
                        // so hours wrap at 24 like a time of day. For example, 1.5 days gives
                        // 12:00:00, where Excel shows 36:00:00.
                        string bracket = code.Substring(i + 1, end - i - 1);
                        if (bracket.StartsWith("$", StringComparison.Ordinal))
                        {
                            string symbol = bracket.Substring(1).Split('-')[0];
                            if (symbol.Length > 0)
                            {
                                result.Append('"').Append(symbol).Append('"');
                            }
                        }

                        i = end;
                        break;
                    case '_':
                        // A space as wide as the next character.
                        result.Append(' ');
                        i++;
                        break;
                    case '*':
                        // Repeats the next character to fill the cell: nothing to fill here.
                        i++;
                        break;
                    // A ? becomes #, so a missing digit shows nothing instead of the space Excel
                    // pads with. Fraction codes such as "# ?/?" are also not shown as fractions,
                    // as Excel shows them.
                    case '?':
                        result.Append('#');
                        hasDigitPlaceholder = true;
                        break;
                    case '0':
                    case '#':
                        result.Append(c);
                        hasDigitPlaceholder = true;
                        break;
                    default:
                        if ("yYdDhHsS".IndexOf(c) >= 0 || ((c == 'm' || c == 'M') && !hasDigitPlaceholder))
                        {
                            isDate = true;
                        }

                        result.Append(c);
                        break;
                }
            }

            // A date code that also has a digit placeholder, such as "mmss.0", ends up formatted
            // as a plain number with its letters kept as literal text. Excel shows such a value as
            // a time.
            if (isDate && !hasDigitPlaceholder)
            {
                return DateFormat(result.ToString());
            }

            isDate = false;
            return result.ToString();
        }

        private static string[] SplitSections(string code)
        {
            var sections = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            foreach (char c in code)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }

                if (c == ';' && !quoted)
                {
                    sections.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }

            sections.Add(current.ToString());
            return sections.ToArray();
        }

        /// <summary>
        /// Converts the date codes: m is a month unless it follows an hour or comes before seconds,
        /// and AM/PM is the designator.
        /// </summary>
        private static string DateFormat(string code)
        {
            code = code.Replace("AM/PM", "tt").Replace("am/pm", "tt").Replace("A/P", "t");
            bool twelveHour = code.Contains("t");
            var result = new StringBuilder();
            char previousUnit = ' ';
            for (int i = 0; i < code.Length; i++)
            {
                char c = char.ToLowerInvariant(code[i]);
                if (code[i] == '"' || code[i] == '\\')
                {
                    int close = code[i] == '"' ? code.IndexOf('"', i + 1) : i + 1;
                    close = close < 0 ? code.Length - 1 : Math.Min(close, code.Length - 1);
                    result.Append(code, i, close - i + 1);
                    i = close;
                    continue;
                }

                int run = 1;
                while (i + run < code.Length && char.ToLowerInvariant(code[i + run]) == c)
                {
                    run++;
                }

                string token;
                switch (c)
                {
                    case 'y':
                        token = run <= 2 ? "yy" : "yyyy";
                        break;
                    case 'd':
                        token = new string('d', Math.Min(run, 4));
                        break;
                    case 'h':
                        token = new string(twelveHour ? 'h' : 'H', Math.Min(run, 2));
                        break;
                    case 's':
                        token = new string('s', Math.Min(run, 2));
                        break;
                    case 'm':
                        bool minute = previousUnit == 'h' || NextUnit(code, i + run) == 's';
                        token = minute ? new string('m', Math.Min(run, 2)) : new string('M', Math.Min(run, 4));
                        break;
                    default:
                        result.Append(code, i, run);
                        i += run - 1;
                        continue;
                }

                result.Append(token);
                previousUnit = c;
                i += run - 1;
            }

            return result.ToString();
        }

        private static char NextUnit(string code, int start)
        {
            for (int i = start; i < code.Length; i++)
            {
                char c = char.ToLowerInvariant(code[i]);
                if ("ydhms".IndexOf(c) >= 0)
                {
                    return c;
                }
            }

            return ' ';
        }
    }
}
