// Part of the in-memory stand-in for Excel (Microsoft.Office.Interop.Excel), a host program that
// cannot run here: the content of one cell. There is no calculation engine: a formula is kept as
// text, and the value of a formula cell stays empty.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The content of a non-empty cell.
    /// </summary>
    internal sealed class CellData
    {
        /// <summary>
        /// Gets or sets the value of the cell (a constant, or <c>null</c> for a formula cell).
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the formula of the cell, starting with '=', or <c>null</c> for a constant.
        /// </summary>
        public string Formula { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the formula is (part of) an array formula.
        /// </summary>
        public bool IsArray { get; set; }

        /// <summary>
        /// Gets a copy of the content.
        /// </summary>
        public CellData Copy()
        {
            return new CellData { Value = this.Value, Formula = this.Formula, IsArray = this.IsArray };
        }
    }
}
