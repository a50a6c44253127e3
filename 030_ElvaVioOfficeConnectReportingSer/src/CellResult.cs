namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System.Diagnostics;
    using OfficeConnect.Common;

    /// <summary>
    /// Result for one report cell. Each constructor sets either the decimal value or the string
    /// value, never both; the mapper adds the row suppressions of the cell.
    /// </summary>
    [DebuggerDisplay("Label:{IsLabel},{StringValue},{DecimalValue}")]
    public class CellResult : ICellResult
    {
        public CellAddress CellAddress { get; }

        /// <summary>
        /// True when the result holds neither a decimal value nor a non-blank string value.
        /// </summary>
        public bool IsEmpty => !DecimalValue.HasValue && string.IsNullOrWhiteSpace(StringValue);

        public decimal? DecimalValue { get; }

        /// <summary>
        ///  For lookup results, this is the value of the lookup value.
        /// </summary>
        public string StringValue { get; }

        /// <summary> True if invalid element name, etc. </summary>
        public bool IsInvalid { get; }

        public bool IsLabel { get; }

        /// <summary> True if the cell's row is hidden when its suppressed cells are all zero. </summary>
        public bool SuppressZero { get; set; }

        /// <summary> True if the cell's row is hidden when its suppressed cells all have no value. </summary>
        public bool SuppressNull { get; set; }

        public CellResult(CellAddress cellAddress, decimal? value)
        {
            this.CellAddress = cellAddress;
            this.DecimalValue = value;
        }

        public CellResult(CellAddress cellAddress, string value)
        {
            this.CellAddress = cellAddress;
            this.StringValue = value;
        }

        public CellResult(CellAddress cellAddress, string value, bool isInvalid)
            : this(cellAddress, value)
        {
            this.IsInvalid = isInvalid;
        }

        public CellResult(CellAddress cellAddress, string value, bool isInvalid, bool isLabel)
            : this(cellAddress, value, isInvalid)
        {
            this.IsLabel = isLabel;
        }
    }
}
