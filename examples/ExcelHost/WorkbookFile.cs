using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    /// <summary>
    /// Opens and saves workbooks for the host. The Excel stand-in keeps workbooks in memory only,
    /// so the host keeps them in a plain XML file: per worksheet its name, whether it is hidden,
    /// its custom properties and the cells' contents (values, or formulas as typed). Opening loads
    /// the file into a new workbook with Excel's events off, as Excel loads a file, and then
    /// activates the workbook.
    /// </summary>
    public static class WorkbookFile
    {
        public static Excel.Workbook Open(Excel.ApplicationClass application, string path)
        {
            XElement file = XElement.Load(path);
            Excel.Workbook previous = application.ActiveWorkbook;
            bool events = application.EnableEvents;
            application.EnableEvents = false;
            Excel.Workbook workbook;
            try
            {
                workbook = application.Workbooks.Add();
                var sheets = file.Elements("worksheet").ToList();
                for (int i = 0; i < sheets.Count; i++)
                {
                    Excel.Worksheet sheet = i == 0
                        ? (Excel.Worksheet)workbook.Worksheets[1]
                        : (Excel.Worksheet)workbook.Worksheets.Add(After: workbook.Worksheets[i]);
                    sheet.Name = (string)sheets[i].Attribute("name");
                    if ((string)sheets[i].Attribute("visible") is string visible)
                    {
                        ((Excel._Worksheet)sheet).Visible = (Excel.XlSheetVisibility)Enum.Parse(typeof(Excel.XlSheetVisibility), visible);
                    }

                    foreach (XElement property in sheets[i].Elements("property"))
                    {
                        sheet.CustomProperties.Add((string)property.Attribute("name"), (string)property.Attribute("value"));
                    }

                    foreach (XElement cell in sheets[i].Elements("cell"))
                    {
                        sheet.get_Range((string)cell.Attribute("ref")).Formula = cell.Value;
                    }
                }

                string active = (string)file.Attribute("activeSheet");
                ((Excel.Worksheet)workbook.Worksheets[string.IsNullOrEmpty(active) ? (object)1 : active]).Activate();
                previous?.Activate();
            }
            finally
            {
                application.EnableEvents = events;
            }

            workbook.Activate();
            workbook.Saved = true;
            return workbook;
        }

        public static void Save(Excel.Workbook workbook, string path)
        {
            var file = new XElement("workbook", new XAttribute("activeSheet", ((Excel.Worksheet)workbook.ActiveSheet).Name));
            foreach (Excel.Worksheet sheet in workbook.Worksheets)
            {
                var element = new XElement("worksheet", new XAttribute("name", sheet.Name));
                if (((Excel._Worksheet)sheet).Visible != Excel.XlSheetVisibility.xlSheetVisible)
                {
                    element.Add(new XAttribute("visible", ((Excel._Worksheet)sheet).Visible));
                }

                foreach (Excel.CustomProperty property in sheet.CustomProperties)
                {
                    element.Add(new XElement("property", new XAttribute("name", property.Name), new XAttribute("value", Convert.ToString(property.Value, CultureInfo.InvariantCulture))));
                }

                Excel.Range used = sheet.UsedRange;
                for (int row = used.Row; row < used.Row + used.Rows.Count; row++)
                {
                    for (int column = used.Column; column < used.Column + used.Columns.Count; column++)
                    {
                        var cell = (Excel.Range)sheet.Cells[row, column];
                        string content = Convert.ToString(cell.Formula, CultureInfo.InvariantCulture);
                        if (!string.IsNullOrEmpty(content))
                        {
                            element.Add(new XElement("cell", new XAttribute("ref", cell.get_Address(false, false)), content));
                        }
                    }
                }

                file.Add(element);
            }

            file.Save(path);
            workbook.Saved = true;
        }
    }
}
