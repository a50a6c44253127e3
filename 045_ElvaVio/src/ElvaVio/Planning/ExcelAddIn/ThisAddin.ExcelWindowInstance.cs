/*
 * Wraps an Excel window as a PlanningViewInfo whose id comes from ExcelAddinUtilities.GetWindowId.
 */
namespace ElvaVio.Planning.ExcelAddIn
{
    using ElvaVio.OfficeConnect.Planning.Sheets;
    using Microsoft.Office.Interop.Excel;

    public class ExcelWindowInstance : PlanningViewInfo
    {
        public ExcelWindowInstance(Window window) : base(GetId(window))
        {
        }

        /// <summary>
        /// The method is static so it can be called in the base constructor call.
        /// </summary>
        private static int GetId(Window window)
        {
            return ExcelAddinUtilities.GetWindowId(window);
        }
    }
}
