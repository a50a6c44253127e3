namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    /// <summary>
    /// This class helps to extract location information from user selected cell references.
    /// </summary>
    public class CellReferenceDataSource : Excel.CellReferenceDataSource
    {
        /// <summary>
        /// Calculation handling is done straight away here rather than left for a later calculate.
        /// </summary>
        protected override bool DeferCalculationHandlingUntilSubsequentCalculate => false;

        public CellReferenceDataSource(ISpreadsheetApplicationClientAsync applicationClient) : base(applicationClient) { }

        /// <summary>
        /// Gets the collection of dependent cell references of a value.
        /// </summary>
        /// <param name="valueProvider">The value provider.</param>
        /// <returns>
        /// The collection of dependent cell references.
        /// </returns>
        protected override async Task<GetFormulasResult> GetFormulasAsync(IGridValueProvider valueProvider)
        {
            var formulas = default(GetFormulasResult);
            try
            {
                // Any exception other than the COM error filtered below still passes to the
                // caller.
                formulas = await base.GetFormulasAsync(valueProvider);
            }

            // These references often cannot be read when a reporting sheet is protected
            // by Excel, this can be seen when Excel makes a "Write-reserved" file, or
            // a workbook password is provided. In this case a cell is referenced in this
            // result; however, nonfatally eat the exception and let the workbook open.
            catch (COMException ex) when (ex.HResult == -2146827284)
            {
                // An empty result takes the place of the formulas, so callers must cope with a
                // null formula set instead of an exception.
                formulas = new GetFormulasResult(null, false);
                Logger.LogException(ex, $"Unable to read formula formulas to get report locations. " +
                    $"This workbook maybe be protected.");
            }

            return formulas;
        }
    }
}
