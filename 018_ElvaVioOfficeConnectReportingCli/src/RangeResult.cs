namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System.Collections.Generic;
    using System.Linq;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    /// <summary>
    /// The values (or formulas) read from a worksheet range, together with the cells of the range
    /// that hold formulas and those that hold array formulas.
    /// </summary>
    public class RangeResult
    {
        /// <summary>
        /// The sheet addresses of the cells that hold a formula.
        /// </summary>
        private readonly HashSet<CellAddress> formulaCells;

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeResult"/> class.
        /// </summary>
        /// <param name="values">The values read from the range.</param>
        /// <param name="hasArrayFormulas">Whether the range holds array formulas.</param>
        /// <param name="formulaCells">The sheet addresses of the cells that hold a formula.</param>
        /// <param name="arrayFormulaCells">The sheet addresses of the cells that hold an array formula.</param>
        public RangeResult(IValuesArray values, bool hasArrayFormulas, IEnumerable<CellAddress> formulaCells, IEnumerable<CellAddress> arrayFormulaCells)
        {
            this.Values = values;
            this.HasArrayFormulas = hasArrayFormulas;
            this.formulaCells = new HashSet<CellAddress>(Throw.IfNull(formulaCells, nameof(formulaCells)));
            this.ArrayFormulaCells = Throw.IfNull(arrayFormulaCells, nameof(arrayFormulaCells)).ToList();
        }

        /// <summary>
        /// Gets the values of the range.
        /// </summary>
        public IValuesArray Values { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the range holds array formulas.
        /// </summary>
        public bool HasArrayFormulas { get; }

        /// <summary>
        /// Gets the sheet addresses of the cells that hold an array formula.
        /// </summary>
        public IEnumerable<CellAddress> ArrayFormulaCells { get; }

        /// <summary>
        /// Determines whether the cell at the given sheet address holds a formula.
        /// </summary>
        /// <param name="cellAddress">The sheet address of the cell.</param>
        /// <returns><c>true</c> if the cell holds a formula; otherwise <c>false</c>.</returns>
        public bool IsFormula(CellAddress cellAddress)
        {
            return this.formulaCells.Contains(cellAddress);
        }

        /// <summary>
        /// Replaces the values of the range.
        /// </summary>
        /// <param name="values">The new values.</param>
        public void SetValues(IValuesArray values)
        {
            this.Values = values;
        }
    }
}
