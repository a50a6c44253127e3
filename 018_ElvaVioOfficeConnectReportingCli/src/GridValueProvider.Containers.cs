namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System.Threading.Tasks;

    /// <summary>
    /// Loads the values and formulas of the range once.
    /// </summary>
    public partial class GridValueProvider
    {
        /// <summary>
        /// Reads the values of the range unless they were read already.
        /// </summary>
        /// <returns>A task that completes when the values are loaded.</returns>
        private async Task TryCreateValuesContainerAsync()
        {
            if (this.values == null)
            {
                this.values = await this.rangeValueProvider.GetValuesAsync(
                    this.rangeInfo.StartRow, this.rangeInfo.StartColumn, this.rangeInfo.EndRow, this.rangeInfo.EndColumn).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads the formulas of the range unless they were read already.
        /// </summary>
        /// <returns>A task that completes when the formulas are loaded.</returns>
        private async Task TryCreateFormulaContainerAsync()
        {
            if (this.formulas == null)
            {
                this.formulas = await this.rangeValueProvider.GetFormulasAsync(
                    this.rangeInfo.StartRow, this.rangeInfo.StartColumn, this.rangeInfo.EndRow, this.rangeInfo.EndColumn).ConfigureAwait(false);
            }
        }
    }
}
