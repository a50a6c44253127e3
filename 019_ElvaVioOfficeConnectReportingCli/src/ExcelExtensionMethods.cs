/*
 * Stores and reads a worksheet's reporting sheet key as a Guid string in one named custom property
 * on the sheet.
 */
using ElvaVio.Common.Office.Excel;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using Excel = Microsoft.Office.Interop.Excel;

    public static class ExcelExtensionMethods
    {
        public static Guid? GetReportingSheetKey(this Excel._Worksheet worksheet)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            var customProperty = worksheet.GetCustomProperty("AdaptiveReportingSheetKey");

            Guid sheetKey = Guid.Empty;
            // A missing property, a null value or text that is not a Guid all return null. A value
            // written by SetReportingSheetKey parses back to the same Guid.
            if (customProperty?.Value != null && Guid.TryParse(customProperty.Value, out sheetKey))
            {
                return sheetKey;
            }

            return null;
        }

        public static void SetReportingSheetKey(this Excel._Worksheet worksheet, Guid sheetKey)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            worksheet.SetCustomProperty("AdaptiveReportingSheetKey", sheetKey.ToString());
        }
    }
}
