using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using ElvaVio.Common.Spreadsheet;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Clients.Excel
{
    /// <summary>
    /// A row or column number of 0 means the whole column or row is addressed.
    /// </summary>
    public static class ExcelAddressHelper
    {

        private enum AddressType { Cell, Row, Column };
        private const string Wildcard = "*";
        private const string Colon = ":";

        /// <summary>
        /// Gets a string that represents a rectangular range of cells in Excel
        /// </summary>
        public static string GetAddress(CellAddress start, CellAddress end)
        {
            var startType = GetAddressType(start);
            var endType = GetAddressType(end);
            // Mixing kinds, such as a cell with a whole row, would yield text Excel cannot read as
            // one range.
            if (startType != endType)
                throw new ArgumentException("Start and end addresses should be of the same type.");            

            switch (startType)
            {
                case AddressType.Cell:
                    var lower = GetCellAddressString(start);
                    // Equal ends give a single cell, so no "A1:A1" is produced.
                    return start == end ? lower : lower + ":" + GetCellAddressString(end);
                case AddressType.Row:
                    return start.Row + ":" + end.Row;
                case AddressType.Column:
                    return GetExcelColumnName(start.Column) + ":" + GetExcelColumnName(end.Column);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets an absolute Excel address that represents a cell, a whole row or a whole column.
        /// </summary>
        public static string GetAddress(CellAddress address)
        {
            switch (GetAddressType(address))
            {
                case AddressType.Cell:
                    return "$" + GetExcelColumnName(address.Column) + "$" + address.Row.ToString(CultureInfo.InvariantCulture);
                case AddressType.Row:
                    // A whole row is written as a range of that row with itself, e.g. row 5 gives
                    // "$5:$5".
                    return "$" + address.Row.ToString(CultureInfo.InvariantCulture) + ":$" + address.Row.ToString(CultureInfo.InvariantCulture);
                case AddressType.Column:
                    var columnLetter = GetExcelColumnName(address.Column);
                    return "$" + columnLetter + ":$" + columnLetter;
                default:
                    return string.Empty;
            }
        }

        public static string GetWildcardCellAddress(CellAddress address)
        {
            // A 0 row or column becomes "*" rather than an error, e.g. column 3 with row 0 gives
            // "$C$*".
            return "$" + (address.Column == 0 ? Wildcard : GetExcelColumnName(address.Column)) + "$" + (address.Row == 0 ? Wildcard : address.Row.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Gets a string that represents a cell address in Excel, where Row and Column numbers 
        /// are converted to a letter-number string format.
        /// </summary>
        public static string GetCellAddressString(CellAddress cellAddress)
        {
            // The layout comes from the CellAddressFormat resource, so the order and separators of
            // column and row follow that resource, not this code.
            return string.Format(CultureInfo.CurrentCulture, Strings.CellAddressFormat,
                                     GetExcelColumnName(cellAddress.Column),
                                     cellAddress.Row.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Gets the type of address that this object represents
        /// </summary>
        private static AddressType GetAddressType(CellAddress address)
        {
            // Row 0 is tested before column 0, so an address with both at 0 counts as a column;
            // GetAddress then builds a column name from column 0.
            if (address.Row == 0)
            {
                return AddressType.Column;
            }
            if (address.Column == 0)
            {
                return AddressType.Row;
            }
            return AddressType.Cell;
        }

        /// <summary>
        /// Gets the Excel column name from the column number, e.g. 3 yields 'C'
        /// </summary>
        public static string GetExcelColumnName(int columnNumber)
        {
            return SpreadsheetUtility.GetColumnName(columnNumber);
        }
    }
}
