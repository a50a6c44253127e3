/*
 * Persists workbooks as an XML document and rebuilds them from it. Open parses the whole file
 * first, then switches events off and fills the workbook returned by Workbooks.Open with document
 * properties, custom XML parts and worksheets in file order; the caller's event setting comes back
 * in a finally block. Only after events are back on does Open activate the workbook, mark it saved
 * and raise WorkbookOpen. Save consults the before-save handlers and returns without writing if
 * they cancel. Otherwise it writes the active sheet's name, the properties, the parts and each
 * worksheet's non-empty cells and names, then marks the workbook saved and raises the after-save
 * event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    /// <summary>
    /// Opens and saves workbooks for the host. The Excel stand-in keeps workbooks in memory only,
    /// so the host keeps them in a plain XML file: the workbook's custom document properties and
    /// custom XML parts (with their ids), and per worksheet its name, whether it is hidden, its
    /// custom properties, its names and the cells' contents (values, or formulas as typed). Opening loads
    /// the file into a new workbook with Excel's events off, as Excel loads a file, and then
    /// activates the workbook and raises WorkbookOpen; saving raises WorkbookBeforeSave (a handler
    /// may cancel it) before the file is written and WorkbookAfterSave after.
    /// </summary>
    public static class WorkbookFile
    {
        public static Excel.Workbook Open(Excel.ApplicationClass application, string path)
        {
            // Parsing comes before anything else, so a malformed file throws while EnableEvents is
            // still untouched.
            XElement file = XElement.Load(path);
            Excel.Workbook previous = application.ActiveWorkbook;
            bool events = application.EnableEvents;
            // Everything up to the finally block runs with events off; the caller's setting is put
            // back even when loading throws, and in that case no workbook is returned.
            application.EnableEvents = false;
            Excel.Workbook workbook;
            try
            {
                workbook = application.Workbooks.Open(path);
                foreach (XElement property in file.Elements("property"))
                {
                    // Only a type of "date" is read back as a DateTime, through XAttribute's XML
                    // date conversion, which matches how Save writes dates; a missing or other
                    // type becomes a string property.
                    object value = (string)property.Attribute("type") == "date" ? (object)(DateTime)property.Attribute("value") : (string)property.Attribute("value");
                    workbook.CustomDocumentProperties.Add((string)property.Attribute("name"), false, (string)property.Attribute("type") == "date" ? MsoDocProperties.msoPropertyTypeDate : MsoDocProperties.msoPropertyTypeString, value);
                }

                foreach (XElement part in file.Elements("customXml"))
                {
                    ((CustomXMLPartsClass)workbook.CustomXMLParts).Load((string)part.Attribute("id"), part.Elements().SingleOrDefault()?.ToString(SaveOptions.DisableFormatting) ?? string.Empty);
                }

                var sheets = file.Elements("worksheet").ToList();
                for (int i = 0; i < sheets.Count; i++)
                {
                    // The workbook's first sheet is reused for the first element and each later
                    // one is added after the sheet before it: with three elements, i = 1 adds
                    // after sheet 1 and i = 2 after sheet 2, keeping file order.
                    Excel.Worksheet sheet = i == 0
                        ? (Excel.Worksheet)workbook.Worksheets[1]
                        : (Excel.Worksheet)workbook.Worksheets.Add(After: workbook.Worksheets[i]);
                    sheet.Name = (string)sheets[i].Attribute("name");
                    // Save writes this attribute only for sheets that are not visible, as the enum
                    // member's name, so a missing attribute leaves the new sheet as it was
                    // created.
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
                        // Assigning through Formula lets a text such as =A1*2 come back as a
                        // formula and anything else as a typed value.
                        sheet.get_Range((string)cell.Attribute("ref")).Formula = cell.Value;
                    }

                    foreach (XElement name in sheets[i].Elements("name"))
                    {
                        // Names go into the sheet's own Names collection under the plain name that
                        // Save kept.
                        sheet.Names.Add((string)name.Attribute("name"), (string)name.Attribute("refersTo"));
                    }
                }

                // A missing or empty activeSheet attribute falls back to index 1, the first sheet;
                // otherwise the sheet is looked up by name.
                string active = (string)file.Attribute("activeSheet");
                ((Excel.Worksheet)workbook.Worksheets[string.IsNullOrEmpty(active) ? (object)1 : active]).Activate();
                // The previously active workbook, if any, is made active again, so the switch to
                // the new one at workbook.Activate happens only once events are back on.
                previous?.Activate();
            }
            finally
            {
                application.EnableEvents = events;
            }

            workbook.Activate();
            // Set after loading, so the freshly filled workbook counts as unchanged.
            workbook.Saved = true;
            application.OnWorkbookOpen(workbook);
            return workbook;
        }

        public static void Save(Excel.Workbook workbook, string path)
        {
            var application = (Excel.ApplicationClass)workbook.Application;
            // A true result means a handler cancelled the save: nothing is written and Saved keeps
            // its value.
            if (application.OnWorkbookBeforeSave(workbook, false))
            {
                return;
            }

            var file = new XElement("workbook", new XAttribute("activeSheet", ((Excel.Worksheet)workbook.ActiveSheet).Name));
            foreach (DocumentProperty property in workbook.CustomDocumentProperties)
            {
                // Dates get a type attribute and XAttribute's round-trip date format; every other
                // value is written as invariant-culture text with no type, so it reopens as a
                // string.
                file.Add(property.Value is DateTime date
                    ? new XElement("property", new XAttribute("name", property.Name), new XAttribute("type", "date"), new XAttribute("value", date))
                    : new XElement("property", new XAttribute("name", property.Name), new XAttribute("value", Convert.ToString(property.Value, CultureInfo.InvariantCulture))));
            }

            foreach (CustomXMLPart part in workbook.CustomXMLParts)
            {
                // A part with empty XML gets no child element, which Open turns back into an empty
                // string.
                file.Add(new XElement("customXml", new XAttribute("id", part.Id), string.IsNullOrEmpty(part.XML) ? null : XElement.Parse(part.XML)));
            }

            foreach (Excel.Worksheet sheet in workbook.Worksheets)
            {
                var element = new XElement("worksheet", new XAttribute("name", sheet.Name));
                if (((Excel._Worksheet)sheet).Visible != Excel.XlSheetVisibility.xlSheetVisible)
                {
                    // Written only for sheets that are not visible, as the enum member's name that
                    // Open parses back.
                    element.Add(new XAttribute("visible", ((Excel._Worksheet)sheet).Visible));
                }

                foreach (Excel.CustomProperty property in sheet.CustomProperties)
                {
                    element.Add(new XElement("property", new XAttribute("name", property.Name), new XAttribute("value", Convert.ToString(property.Value, CultureInfo.InvariantCulture))));
                }

                Excel.Range used = sheet.UsedRange;
                // The loops cover exactly the used range: for a used range B2:C3, Row = 2 and
                // Rows.Count = 2 give rows 2 and 3, and columns 2 and 3 likewise.
                for (int row = used.Row; row < used.Row + used.Rows.Count; row++)
                {
                    for (int column = used.Column; column < used.Column + used.Columns.Count; column++)
                    {
                        var cell = (Excel.Range)sheet.Cells[row, column];
                        // Formula gives a formula's text or a constant's value; cells whose
                        // content is empty are left out of the file.
                        string content = Convert.ToString(cell.Formula, CultureInfo.InvariantCulture);
                        if (!string.IsNullOrEmpty(content))
                        {
                            // get_Address(false, false) gives a relative reference such as B2, the
                            // form Open hands back to get_Range.
                            element.Add(new XElement("cell", new XAttribute("ref", cell.get_Address(false, false)), content));
                        }
                    }
                }

                foreach (Excel.Name name in sheet.Names)
                {
                    // A sheet-level name such as Sheet1!Total is stored as Total, the part after
                    // the last '!', because Open adds it to the sheet's own Names again.
                    element.Add(new XElement("name", new XAttribute("name", name.Name.Split('!').Last()), new XAttribute("refersTo", name.Value)));
                }

                file.Add(element);
            }

            file.Save(path);
            workbook.Saved = true;
            // Raised with true for its success argument once the file has been written.
            application.OnWorkbookAfterSave(workbook, true);
        }
    }
}
