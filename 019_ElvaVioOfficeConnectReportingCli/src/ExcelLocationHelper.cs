/*
 * Turns the cells of an Excel worksheet into location records that can include cell values. Two
 * entry points share one iterator: the current application selection, or any given range used as
 * an extension method. Each area of the range is reported in one of three ways. Whole rows give
 * one record per row with column 0, whole columns give one record per column with row 0, and
 * ordinary blocks give one record per cell. Because the iterator is lazy, no Excel calls inside it
 * run until the result is enumerated.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.Office.Interop.Excel;

    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using Range = Microsoft.Office.Interop.Excel.Range;

    internal static class ExcelLocationHelper
    {
        /// <summary>
        /// Only the location part of each record is returned, and cell values are never read here;
        /// the null check runs at call time because this method is not itself an iterator.
        /// </summary>
        public static IEnumerable<ILocationInfo> GetSelectedLocations(Worksheet worksheet)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException(nameof(worksheet));
            }

            // Any selection that is not a cell Range gives an empty sequence.
            if (worksheet.Application.Selection is Range selection)
            {
                Workbook workbook = worksheet.Parent;

                return GetLocationInfo(worksheet, selection.Areas, workbook.FullName)
                    .Select(l => l.LocationInfo);
            }

            return Enumerable.Empty<LocationInfo>();
        }

        public static IEnumerable<RangeValue> GetChanges(this Range range)
        {
            // Runs at call time, since only the private helper defers its work.
            ElvaVio.Common.Throw.IfNull(range, nameof(range));

            var worksheet = range.Worksheet;

            // Passing true makes every plain-block cell carry its value and error flag; whole-row
            // and whole-column entries still carry a null value.
            return GetLocationInfo(worksheet, range.Areas, ((Workbook)worksheet.Parent).FullName, true);
        }

        private static IEnumerable<RangeValue> GetLocationInfo(Worksheet worksheet, Areas areas, string bookName, bool getCellValues = false)
        {
            // The sheet's total column and row counts show whether an area spans entire rows or
            // columns.
            var columnCount = worksheet.Columns.Count;
            var rowCount = worksheet.Rows.Count;

            var client = new WorksheetClient(worksheet);
            var worksheetGuid = client.GetSheetId();
            var worksheetIndex = worksheet.Index;
            var worksheetName = worksheet.Name;
            var worksheetFunction = default(WorksheetFunction);

            // Excel collections are 1-based, so the loops run from 1 up to Count inclusive.
            for (var areaIndex = 1; areaIndex <= areas.Count; areaIndex++)
            {
                var area = areas[areaIndex];

                var rows = area.Rows;
                var columns = area.Columns;

                var areaColumnCount = columns.Count;
                var areaRowCount = rows.Count;

                // A whole-sheet area ends the entire enumeration, so any areas after it are not
                // reported either.
                if (areaColumnCount == columnCount && areaRowCount == rowCount)
                {
                    // we have to have a sheet selection.

                    yield break;
                }

                // For a selection of rows 3:4, this yields addresses (3,0) and (4,0), because Row
                // gives the absolute sheet row.
                if (areaColumnCount == columnCount)
                {
                    for (var rowIndex = 1; rowIndex <= areaRowCount; rowIndex++)
                    {
                        yield return new RangeValue(null, LocationHelper.GetLocationInfo(
                            bookName,
                            new SheetInfo(
                                guid: worksheetGuid,
                                index: worksheetIndex,
                                name: worksheetName),
                            new CellAddress(rows[rowIndex].Row, 0)));
                    }

                    continue;
                }

                if (areaRowCount == rowCount)
                {
                    for (var columnIndex = 1; columnIndex <= areaColumnCount; columnIndex++)
                    {
                        yield return new RangeValue(null, LocationHelper.GetLocationInfo(
                            bookName,
                            new SheetInfo(
                                guid: worksheetGuid,
                                index: worksheetIndex,
                                name: worksheetName),
                            new CellAddress(0, columns[columnIndex].Column)));
                    }

                    continue;
                }

                // Normal area selection

                var cells = area.Cells;

                // Cells are visited row by row, so an area of A1:B2 yields A1, B1, A2 and B2 in
                // that order.
                for (var rowIndex = 1; rowIndex <= areaRowCount; rowIndex++)
                {
                    for (var columnIndex = 1; columnIndex <= areaColumnCount; columnIndex++)
                    {
                        var range = (Range)cells[rowIndex, columnIndex];

                        var locationInfo = LocationHelper.GetLocationInfo(
                            bookName,
                            new SheetInfo(
                                guid: worksheetGuid,
                                index: worksheetIndex,
                                name: worksheetName),
                            new CellAddress(range.Row, range.Column));

                        var value = default(object);
                        var isError = false;

                        if (getCellValues)
                        {
                            value = range.Value2;

                            if (range.HasFormula)
                            {
                                // The WorksheetFunction object is fetched only the first time a
                                // formula cell needs it and is then reused for later cells.
                                worksheetFunction ??= worksheet.Application.WorksheetFunction;

                                isError = worksheetFunction.IsError(range);
                            }
                        }

                        yield return new RangeValue(value, isError, locationInfo);
                    }
                }
            }
        }
    }
}
