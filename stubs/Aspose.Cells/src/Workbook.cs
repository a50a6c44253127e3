// Stand-in for the workbook of the paid spreadsheet library Aspose.Cells, which is never used
// here. The workbook file (.xlsx) is read with DocumentFormat.OpenXml into memory: its sheets,
// cells, rows, column widths, merged areas and defined names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OpenXmlCell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using OpenXmlRow = DocumentFormat.OpenXml.Spreadsheet.Row;

namespace Aspose.Cells
{
    /// <summary>
    /// A workbook read from a file.
    /// </summary>
    public class Workbook : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Workbook"/> class from a workbook file.
        /// </summary>
        /// <param name="file">The path of the workbook file.</param>
        /// <param name="loadOptions">The load options.</param>
        /// <exception cref="CellsException">The file is not a workbook that can be read.</exception>
        public Workbook(string file, LoadOptions loadOptions)
        {
            var worksheets = new List<Worksheet>();
            var names = new List<Name>();
            this.Worksheets = new WorksheetCollection(worksheets, new NameCollection(names));

            try
            {
                using (var document = SpreadsheetDocument.Open(file, false))
                {
                    this.Load(document, worksheets, names);
                }
            }
            catch (Exception ex) when (ex is OpenXmlPackageException || ex is FileFormatException || ex is InvalidDataException || ex is NotSupportedException)
            {
                throw new CellsException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets the worksheets of the workbook.
        /// </summary>
        public WorksheetCollection Worksheets { get; }

        /// <summary>
        /// Releases the workbook. The file is closed once it has been read, so there is nothing left to release.
        /// </summary>
        public void Dispose()
        {
        }

        private void Load(SpreadsheetDocument document, List<Worksheet> worksheets, List<Name> names)
        {
            WorkbookPart workbookPart = document.WorkbookPart;
            var sharedStrings = workbookPart.SharedStringTablePart?.SharedStringTable?.Elements<SharedStringItem>().Select(i => i.InnerText).ToList() ?? new List<string>();
            Stylesheet stylesheet = workbookPart.WorkbookStylesPart?.Stylesheet;
            var numberFormats = stylesheet?.CellFormats?.Elements<CellFormat>().Select(f => NumberFormatOf(stylesheet, f.NumberFormatId?.Value ?? 0)).ToList() ?? new List<string>();

            foreach (Sheet sheet in workbookPart.Workbook.Sheets.Elements<Sheet>())
            {
                var worksheet = new Worksheet(sheet.Name?.Value);
                worksheets.Add(worksheet);
                if (!(workbookPart.GetPartById(sheet.Id) is WorksheetPart worksheetPart))
                {
                    continue;
                }

                this.LoadSheet(worksheetPart.Worksheet, worksheet, sharedStrings, numberFormats);
            }

            DefinedNames definedNames = workbookPart.Workbook.DefinedNames;
            if (definedNames != null)
            {
                foreach (DefinedName definedName in definedNames.Elements<DefinedName>())
                {
                    Worksheet localSheet = definedName.LocalSheetId != null && definedName.LocalSheetId.Value < worksheets.Count ? worksheets[(int)definedName.LocalSheetId.Value] : null;
                    string text = localSheet == null ? definedName.Name?.Value : localSheet.Name + "!" + definedName.Name?.Value;
                    bool hidden = definedName.Hidden != null && definedName.Hidden.Value;
                    names.Add(new Name(text, "=" + definedName.Text, !hidden, localSheet, worksheets));
                }
            }
        }

        private void LoadSheet(DocumentFormat.OpenXml.Spreadsheet.Worksheet sheet, Worksheet worksheet, List<string> sharedStrings, List<string> numberFormats)
        {
            Cells cells = worksheet.Cells;
            SheetFormatProperties format = sheet.GetFirstChild<SheetFormatProperties>();
            if (format?.DefaultColumnWidth != null)
            {
                cells.DefaultColumnWidth = format.DefaultColumnWidth.Value;
            }

            foreach (Column column in sheet.Elements<Columns>().SelectMany(c => c.Elements<Column>()))
            {
                bool hidden = column.Hidden != null && column.Hidden.Value;
                double width = hidden ? 0 : column.Width?.Value ?? cells.DefaultColumnWidth;
                for (uint index = column.Min?.Value ?? 1; index <= (column.Max?.Value ?? column.Min?.Value ?? 1); index++)
                {
                    cells.ColumnWidths[(int)index - 1] = width;
                }
            }

            SheetData sheetData = sheet.GetFirstChild<SheetData>();
            int rowIndex = -1;
            foreach (OpenXmlRow row in sheetData?.Elements<OpenXmlRow>() ?? Enumerable.Empty<OpenXmlRow>())
            {
                rowIndex = row.RowIndex != null ? (int)row.RowIndex.Value - 1 : rowIndex + 1;
                cells.Rows[rowIndex] = new Row(row.Hidden != null && row.Hidden.Value);
                int columnIndex = -1;
                foreach (OpenXmlCell cell in row.Elements<OpenXmlCell>())
                {
                    if (cell.CellReference != null && CellReference.TryParse(cell.CellReference.Value, out CellArea area))
                    {
                        rowIndex = area.FirstRow;
                        columnIndex = area.FirstColumn;
                    }
                    else
                    {
                        columnIndex++;
                    }

                    int style = (int)(cell.StyleIndex?.Value ?? 0);
                    string numberFormat = style < numberFormats.Count ? numberFormats[style] : null;
                    cells.Add(rowIndex, columnIndex, ValueOf(cell, sharedStrings), numberFormat);
                }
            }

            foreach (MergeCell mergeCell in sheet.Elements<MergeCells>().SelectMany(m => m.Elements<MergeCell>()))
            {
                if (CellReference.TryParse(mergeCell.Reference?.Value, out CellArea area))
                {
                    cells.MergedAreas.Add(area);
                }
            }
        }

        /// <summary>
        /// Gets the value of a cell: a text, a double or a boolean, or <c>null</c> when it has none.
        /// </summary>
        private static object ValueOf(OpenXmlCell cell, List<string> sharedStrings)
        {
            CellValues type = cell.DataType?.Value ?? CellValues.Number;
            if (type == CellValues.InlineString)
            {
                return cell.InlineString?.InnerText;
            }

            string text = cell.CellValue?.Text;
            if (text == null)
            {
                return null;
            }

            switch (type)
            {
                case CellValues.SharedString:
                    return int.TryParse(text, out int index) && index >= 0 && index < sharedStrings.Count ? sharedStrings[index] : null;
                case CellValues.Boolean:
                    return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                case CellValues.Number:
                case CellValues.Date:
                    return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number) ? (object)number : text;
                default:
                    return text;
            }
        }

        /// <summary>
        /// Gets the format code of a number format: a custom one of the workbook, or a built-in one.
        /// </summary>
        private static string NumberFormatOf(Stylesheet stylesheet, uint id)
        {
            NumberingFormat custom = stylesheet.NumberingFormats?.Elements<NumberingFormat>().FirstOrDefault(f => f.NumberFormatId?.Value == id);
            return custom?.FormatCode?.Value ?? NumberFormat.BuiltIn(id);
        }
    }
}
