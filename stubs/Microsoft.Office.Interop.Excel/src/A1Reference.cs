// Part of the in-memory stand-in for Excel (Microsoft.Office.Interop.Excel), a host program that
// cannot run here: reading and writing A1-style references.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Reads and writes A1-style references such as <c>$A$1</c>, <c>A1:C3</c>, <c>C:E</c> and <c>5:7</c>.
    /// </summary>
    internal static class A1Reference
    {
        /// <summary>
        /// The number of rows of a worksheet.
        /// </summary>
        public const int MaxRows = 1048576;

        /// <summary>
        /// The number of columns of a worksheet.
        /// </summary>
        public const int MaxColumns = 16384;

        /// <summary>
        /// The HRESULT of Excel's generic error, returned for a reference it cannot read.
        /// </summary>
        public const int GenericError = unchecked((int)0x800A03EC);

        private static readonly Regex PartPattern = new Regex(@"^\$?(?<column>[A-Za-z]{1,3})?\$?(?<row>[0-9]{1,7})?$", RegexOptions.CultureInvariant);

        /// <summary>
        /// Reads a reference of one or more areas, separated by commas or by the provided list separator.
        /// </summary>
        public static List<RangeArea> Parse(string reference, string listSeparator)
        {
            var areas = new List<RangeArea>();
            string[] separators = string.IsNullOrEmpty(listSeparator) ? new[] { "," } : new[] { ",", listSeparator };
            foreach (string text in (reference ?? string.Empty).Split(separators, StringSplitOptions.None))
            {
                areas.Add(ParseArea(text.Trim()));
            }

            return areas;
        }

        /// <summary>
        /// Writes the reference of an area.
        /// </summary>
        public static string Format(RangeArea area, bool rowAbsolute, bool columnAbsolute)
        {
            string rowMark = rowAbsolute ? "$" : string.Empty;
            string columnMark = columnAbsolute ? "$" : string.Empty;
            if (area.IsWholeRows)
            {
                return rowMark + area.Row1.ToString(CultureInfo.InvariantCulture) + ":" + rowMark + area.Row2.ToString(CultureInfo.InvariantCulture);
            }

            if (area.IsWholeColumns)
            {
                return columnMark + ColumnName(area.Column1) + ":" + columnMark + ColumnName(area.Column2);
            }

            string first = columnMark + ColumnName(area.Column1) + rowMark + area.Row1.ToString(CultureInfo.InvariantCulture);
            if (area.RowCount == 1 && area.ColumnCount == 1)
            {
                return first;
            }

            return first + ":" + columnMark + ColumnName(area.Column2) + rowMark + area.Row2.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the letters of a one-based column number (1 is A, 27 is AA).
        /// </summary>
        public static string ColumnName(int column)
        {
            var name = new StringBuilder();
            while (column > 0)
            {
                int digit = (column - 1) % 26;
                name.Insert(0, (char)('A' + digit));
                column = (column - digit - 1) / 26;
            }

            return name.ToString();
        }

        /// <summary>
        /// Gets the one-based column number of column letters (A is 1, AA is 27).
        /// </summary>
        public static int ColumnNumber(string letters)
        {
            int column = 0;
            foreach (char letter in letters.ToUpperInvariant())
            {
                column = (column * 26) + (letter - 'A' + 1);
            }

            return column;
        }

        private static RangeArea ParseArea(string text)
        {
            string[] parts = text.Split(':');
            if (parts.Length > 2)
            {
                throw InvalidReference(text);
            }

            Match first = PartPattern.Match(parts[0]);
            Match last = PartPattern.Match(parts[parts.Length - 1]);
            if (!first.Success || !last.Success)
            {
                throw InvalidReference(text);
            }

            bool firstHasColumn = first.Groups["column"].Success, firstHasRow = first.Groups["row"].Success;
            bool lastHasColumn = last.Groups["column"].Success, lastHasRow = last.Groups["row"].Success;
            RangeArea area;
            if (firstHasColumn && firstHasRow && lastHasColumn && lastHasRow)
            {
                area = new RangeArea(Row(first), Column(first), Row(last), Column(last));
            }
            else if (parts.Length == 2 && firstHasColumn && lastHasColumn && !firstHasRow && !lastHasRow)
            {
                area = new RangeArea(1, Column(first), MaxRows, Column(last));
            }
            else if (parts.Length == 2 && firstHasRow && lastHasRow && !firstHasColumn && !lastHasColumn)
            {
                area = new RangeArea(Row(first), 1, Row(last), MaxColumns);
            }
            else
            {
                throw InvalidReference(text);
            }

            if (area.Row1 < 1 || area.Row2 > MaxRows || area.Column1 < 1 || area.Column2 > MaxColumns)
            {
                throw InvalidReference(text);
            }

            return area;
        }

        private static int Row(Match part)
        {
            return int.Parse(part.Groups["row"].Value, CultureInfo.InvariantCulture);
        }

        private static int Column(Match part)
        {
            return ColumnNumber(part.Groups["column"].Value);
        }

        private static COMException InvalidReference(string text)
        {
            return new COMException("Exception from HRESULT: 0x800A03EC (invalid reference '" + text + "')", GenericError);
        }
    }
}
