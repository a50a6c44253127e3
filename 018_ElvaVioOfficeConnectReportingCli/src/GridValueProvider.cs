namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    /// <summary>
    /// Provides cell values from a Worksheet Excel.
    /// </summary>
    /// <seealso cref="ElvaVio.OfficeConnect.Reporting.Clients.Interfaces.IGridValueProvider" />
    public partial class GridValueProvider : IGridValueProvider
    {
        /// <summary>
        /// The range value provider
        /// </summary>
        private readonly IRangeValueProvider rangeValueProvider;

        /// <summary>
        /// The range information
        /// </summary>
        private readonly RangeInfo rangeInfo;

        /// <summary>
        /// The values
        /// </summary>
        private IValuesArray values;

        /// <summary>
        /// The formulas.
        /// </summary>
        private IValuesArray formulas;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridValueProvider"/> class.
        /// </summary>
        /// <param name="rangeValueProvider">The range value provider.</param>
        /// <param name="rangeInfo">The range information.</param>
        public GridValueProvider(IRangeValueProvider rangeValueProvider, RangeInfo rangeInfo)
        {
            this.rangeValueProvider = Throw.IfNull(rangeValueProvider, nameof(rangeValueProvider));
            this.rangeInfo = Throw.IfNull(rangeInfo, nameof(rangeInfo));
        }

        /// <summary>
        ///  Gets the values from the excel provider async
        /// </summary>
        /// <returns>
        ///  Task as asynchronous operation having the values array
        /// </returns>
        public async Task<IValuesArray> GetValuesAsync()
        {
            // TryCreateValuesContainerAsync reads the values once; the result is whatever it left in the
            // values field, which may still be null.
            await this.TryCreateValuesContainerAsync().ConfigureAwait(false);
            return this.values;
        }

        /// <summary>
        /// Gets the formulas from the excel provider async.
        /// </summary>
        /// <returns>
        /// Awaitable task with cell formulas
        /// </returns>
        public async Task<IValuesArray> GetFormulasAsync()
        {
            // The formulas field is filled the same way as values, so a caller can get null back
            // if nothing was loaded.
            await this.TryCreateFormulaContainerAsync().ConfigureAwait(false);
            return this.formulas;
        }

        /// <summary>
        /// Gets the value for excel cell async
        /// </summary>
        /// <param name="cellAddress">
        /// The index specified to indicate row and column of the object
        /// </param>
        /// <returns>
        /// Task as asynchronous operation having the value of the excel cell
        /// </returns>
        public async Task<object> GetValueAsync(CellAddress cellAddress)
        {
            return await this.GetValueAsync(cellAddress.Row, cellAddress.Column).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the value for excel cell async
        /// </summary>
        /// <param name="row">
        /// The index specified to indicate the row
        /// </param>
        /// <param name="column">
        /// The index specified to indicate a column
        /// </param>
        /// <returns>
        /// Task as asynchronous operation having the value of the excel cell
        /// </returns>
        public async Task<object> GetValueAsync(int row, int column)
        {
            // Values load on the first cell read and are then reused, so later edits to the sheet
            // are not seen by this instance.
            if (this.values == null)
            {
                this.values = await this.GetValuesAsync().ConfigureAwait(false);
            }

            // Row and column index the loaded array directly, so they must fall within its bounds,
            // which follow the range this provider was built with.
            return this.values[row, column];
        }
    }
}
