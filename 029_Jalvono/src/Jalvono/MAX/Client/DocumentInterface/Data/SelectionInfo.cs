namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    using System;
    using System.Globalization;
    using ElvaVio.Common.Spreadsheet;
    using ElvaVio.OfficeConnect.Common;
    using Jalvono.MAX.Common.Data;

    /// <summary>
    /// One selected cell, row (column 0) or column (row 0) of a template region, or a selected block
    /// of a document. Selections sort by row, then by column.
    /// </summary>
    [Serializable]
    public class SelectionInfo : IComparable<SelectionInfo>, IComparable
    {
        public SelectionInfo()
        {
        }

        public SelectionInfo(CellAddress address)
        {
            this.Address = address;
        }

        public SelectionInfo(int row, int column)
            : this(new CellAddress(row, column))
        {
        }

        public SelectionInfo(DetailBlockKey blockKey)
        {
            this.BlockKey = blockKey;
        }

        /// <summary>
        /// The region of the selection: its sheet, cell and block.
        /// </summary>
        public RegionKey TheRegion { get; } = new RegionKey();

        /// <summary>
        /// The selected block of a document, if any.
        /// </summary>
        public DetailBlockKey BlockKey
        {
            get { return this.TheRegion.MyBlockKey as DetailBlockKey; }
            set { this.TheRegion.MyBlockKey = value; }
        }

        public CellAddress Address
        {
            get { return this.TheRegion.MyCellAddress; }
            set { this.TheRegion.MyCellAddress = value; }
        }

        public int Row => this.Address.Row;

        public int Column => this.Address.Column;

        /// <summary>
        /// Whether a cell, a whole row or a whole column is selected.
        /// </summary>
        public ExcelSelection MyExcelSelection => this.Column == 0 ? ExcelSelection.Row : this.Row == 0 ? ExcelSelection.Col : ExcelSelection.Cell;

        /// <summary>
        /// The A1 address of the selection: "C5" for a cell, "5" for a row, "C" for a column.
        /// </summary>
        public string GetExcelAddress()
        {
            switch (this.MyExcelSelection)
            {
                case ExcelSelection.Row:
                    return this.Row.ToString(CultureInfo.InvariantCulture);
                case ExcelSelection.Col:
                    return SpreadsheetUtility.GetColumnName(this.Column);
                default:
                    return SpreadsheetUtility.GetColumnName(this.Column) + this.Row.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The A1 address of the selection as a range on its own: "C5", "5:5" or "C:C".
        /// </summary>
        public string GetExcelSingleCellAddress()
        {
            return this.MyExcelSelection == ExcelSelection.Cell ? this.GetExcelAddress() : this.GetExcelAddress() + ":" + this.GetExcelAddress();
        }

        /// <summary>
        /// Describes the selection for the user: "C5", "Row 5" or "Column C".
        /// </summary>
        public string GetExcelSelectionDescription()
        {
            switch (this.MyExcelSelection)
            {
                case ExcelSelection.Row:
                    return "Row " + this.GetExcelAddress();
                case ExcelSelection.Col:
                    return "Column " + this.GetExcelAddress();
                default:
                    return this.GetExcelAddress();
            }
        }

        public int CompareTo(SelectionInfo other)
        {
            if (other == null)
            {
                return 1;
            }

            int result = this.Row.CompareTo(other.Row);
            return result != 0 ? result : this.Column.CompareTo(other.Column);
        }

        public int CompareTo(object obj)
        {
            return this.CompareTo(obj as SelectionInfo);
        }

        public override bool Equals(object obj)
        {
            SelectionInfo other = obj as SelectionInfo;
            return other != null && other.Address == this.Address && Equals(other.BlockKey, this.BlockKey);
        }

        public override int GetHashCode()
        {
            return this.Address.GetHashCode();
        }
    }
}
