using Microsoft.Office.Interop.Excel;

namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// Changes the calculation mode of Excel and tells when a change is under way.
    /// </summary>
    public static class ExcelCalculationUtility
    {
        /// <summary>
        /// Gets a value indicating whether the calculation mode is being changed. Excel may
        /// recalculate, and raise its calculate events, while the mode changes.
        /// </summary>
        /// <value><c>true</c> while <see cref="SetCalculation"/> runs; otherwise <c>false</c>.</value>
        public static bool IsCalculationChanging { get; private set; }

        /// <summary>
        /// Sets the calculation mode of the provided application.
        /// </summary>
        /// <param name="application">The Excel application.</param>
        /// <param name="calculation">The calculation mode.</param>
        public static void SetCalculation(_Application application, XlCalculation calculation)
        {
            IsCalculationChanging = true;
            try
            {
                application.Calculation = calculation;
            }
            finally
            {
                IsCalculationChanging = false;
            }
        }
    }
}
