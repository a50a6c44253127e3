// Stand-in for the XlCalculation enumeration of the Excel primary interop assembly (Microsoft.Office.Interop.Excel). Excel is a
// host program and cannot run here; this enumeration holds only the members the code uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The calculation mode of the application.
    /// </summary>
    public enum XlCalculation
    {
        /// <summary>
        /// Excel recalculates on every change.
        /// </summary>
        xlCalculationAutomatic = -4105,

        /// <summary>
        /// Excel recalculates only on request.
        /// </summary>
        xlCalculationManual = -4135,
    }
}
