/*
 * Maps the reporting layer's DeleteDirection onto the matching Excel delete shift direction for
 * interop range deletes.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal static class DeleteDirectionExtensions
    {
        public static Excel.XlDeleteShiftDirection ToExcelValue(this DeleteDirection direction)
        {
            switch (direction)
            {
                case DeleteDirection.Left:
                    return Excel.XlDeleteShiftDirection.xlShiftToLeft;
                case DeleteDirection.Up:
                    return Excel.XlDeleteShiftDirection.xlShiftUp;
            }

            // Any value other than Left or Up, including an undefined value cast to the enum,
            // reaches this line and throws.
            throw new NotSupportedException("The DeleteDirection value is not supported: " + direction);
        }
    }
}
