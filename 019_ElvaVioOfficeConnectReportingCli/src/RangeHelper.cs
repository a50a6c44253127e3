using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ElvaVio.Common;
using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Clients.Excel;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal class RangeHelper : IRangeHelper
    {
        private readonly Excel.Worksheet sheet;
        private readonly Lazy<string> excelListSeperator;

        // max range address length is 255 characters including ':' and reference to the sheet name
        private const int MaximumCellAddressLength = 255;

        public RangeHelper(Excel.Worksheet sheet)
        {
            this.sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));

            // The value corresponding to the list separator specified in Windows language and regional settings.
            // Typically Office languages are synchronized to Windows settings, 
            // so this provides a way to get Office localized value. 
            // Obtain it from the application is expensive, so it is done lazily.
            excelListSeperator = new Lazy<string>(() => sheet.Application.GetListSeparator());
        }

        public Excel.Range GetCombinedRangeFromCellAddresses(IEnumerable<CellAddress> addresses, CancellationToken cancellationToken)
        {
            if (addresses.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(addresses));
            }

            var cellRanges = GetCellRanges(addresses, cancellationToken);

            return CombineRanges(cellRanges, cancellationToken);
        }

        public Excel.Range GetCombinedRangeFromCellAddresses(IEnumerable<CellAddress> addresses)
        {
            return GetCombinedRangeFromCellAddresses(addresses, CancellationToken.None);
        }

        /// <summary>
        /// Gets a range which contains cells specified in the addresses.
        /// </summary>
        /// <param name="addresses"></param>
        /// <returns></returns>
        /// <remarks>The cells range may not be rectangle.  </remarks>
        public Excel.Range GetCellsRange(IEnumerable<CellAddress> addresses)
        {
            Excel.Range cells = null;
            foreach (var item in GetCellRanges(addresses))
            {
                // Returns null when no chunk could be built; the first range seeds the union
                // because Union needs two non-null ranges.
                cells = cells == null ? item : sheet.Application.Union(cells, item);
            }

            return cells;
        }

        /// <summary>
        /// When select many cells, formats are applied to each cell. Sometimes one error will give
        /// all the rest cells with #NUM error. It is considered as a bug of Excel, but no one has 
        /// fixed it yet. To avoid this problem and make good performance at the same time, use a 
        /// combined range to get and set cell value instead of cell(indeger_row, integer_column) 
        /// property.
        /// </summary>
        /// <remarks>
        /// Combined range is faster when get/set a lot of cell values. Otherwise it is slower when
        /// get/set smaller number of cell values.
        /// </remarks>
        public IEnumerable<Excel.Range> GetCellRanges(IEnumerable<CellAddress> addresses)
        {
            return GetCellRanges(addresses, CancellationToken.None);
        }

        public IEnumerable<Excel.Range> GetCellRanges(IEnumerable<CellAddress> addresses, CancellationToken cancellationToken)
        {
            if (addresses.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(addresses));
            }

            var list = new List<Excel.Range>();
            var sb = new StringBuilder();
            var chunkAddresses = new List<CellAddress>();

            foreach (var address in addresses)
            {
                // On cancellation the ranges built so far are returned; the pending chunk in the
                // builder is discarded.
                if (cancellationToken.IsCancellationRequested)
                {
                    // cancel getting remaining cells if cancellation is requested
                    return list;
                }

                // represents the cell like R1C1 in the excel's language
                var cellAddress = ExcelAddressHelper.GetAddress(address) + excelListSeperator.Value;

                // Chunks the address list so each range string stays within 255 characters. The
                // address that would overflow starts the next chunk, so no address is dropped. An
                // address longer than the limit on its own would still produce an overlong chunk.
                if (sb.Length + cellAddress.Length > MaximumCellAddressLength)
                {
                    // max range address length is 255 characters including ':' and reference to the sheet name
                    // so it is not possible to put all the cellsAddress into a range string as it is very long.

                    var str = sb.ToString();
                    // remove the last ','
                    str = str.Substring(0, str.Length - 1);

                    // create the range
                    var partialRange = GetRange(str, chunkAddresses);
                    if (partialRange != null)
                    {
                        list.Add(partialRange);
                    }

                    // create a new range object
                    sb = new StringBuilder();
                    sb.Append(cellAddress);
                    chunkAddresses = new List<CellAddress> { address };
                }
                else
                {
                    sb.Append(cellAddress);
                    chunkAddresses.Add(address);
                }
            }

            var rangeListStr = sb.ToString();
            if (rangeListStr.Length > 0)
            {
                // Drops the trailing list separator, which was appended after every address
                // including the last one.
                rangeListStr = rangeListStr.Substring(0, rangeListStr.Length - 1);
                // Every chunk passes addresses, so each can fall back to a cell-by-cell union
                // when Excel rejects the address string.
                var partialRange = GetRange(rangeListStr, chunkAddresses);
                if (partialRange != null)
                {
                    list.Add(partialRange);
                }
            }

            return list;
        }

        public Excel.Range CombineRanges(IEnumerable<Excel.Range> ranges, CancellationToken cancellationToken)
        {
            if (ranges.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(ranges));
            }

            // If cancellation is requested partway, the union built so far is returned, which may
            // cover only some of the ranges.
            var finalRange = ranges.First();

            // combine all subranges into one combined range to solve the potential #NUM error problem   
            // see comments of GetCellsRange()
            if (ranges.HasMoreThanOneItem())
            {
                foreach (var range in ranges.Skip(1))
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // cancel getting remaining cells if cancellation is requested                        
                        return finalRange;
                    }

                    finalRange = sheet.Union(finalRange, range);
                }
            }

            return finalRange;
        }

        /// <summary>
        /// Gets the addresses of the cells satisfying the certain criteria within cells specified by the
        /// addresses. The criteria is to get all cells have formula.
        /// </summary>
        /// <remarks>
        /// xlCellTypeFormulas and xlCellTypeConstants don't take effect! It returns all cells whose type is 
        /// String (in web client aspect)
        /// Looping thru all cells is too slow. The behavior is currently can't be changed because of
        /// caller
        /// </remarks>
        public IEnumerable<CellAddress> GetFormulaCells(IEnumerable<CellAddress> cellAddresses, CancellationToken cancellationToken)
        {
            ElvaVio.Common.Throw.IfNull(cellAddresses, nameof(cellAddresses));

            if (cancellationToken.IsCancellationRequested)
            {
                return Array.Empty<CellAddress>();
            }

            // Empty addresses are filtered out first, because the combine step throws on an empty
            // list.
            var addresses = cellAddresses.Where(c => !c.IsEmpty);
            if (!addresses.Any())
            {
                return Array.Empty<CellAddress>();
            }

            var range = GetCombinedRangeFromCellAddresses(addresses, cancellationToken);


            // Checked again because the combined range may be incomplete when cancellation was
            // requested during its construction.
            if (cancellationToken.IsCancellationRequested)
            {
                return Array.Empty<CellAddress>();
            }
            return GetFormulaCells(range);
        }

        public static IEnumerable<CellAddress> GetFormulaCells(Excel.Range range)
        {
            // HasFormula is false only when no cell holds a formula; for mixed ranges it is not a
            // bool, so the comparison continues and SpecialCells is used.
            if (range.HasFormula.Equals(false))
            {
                yield break;
            }

            var formulaCells = range.SpecialCells(Excel.XlCellType.xlCellTypeFormulas);

            // range could be any type and formulaCells will contains all cells with formula in range argument
            foreach (Excel.Range cell in formulaCells.Cells)
            {
                yield return new CellAddress(cell.Row, cell.Column);
            }
        }

        public static Excel.Range[] GetCells(Excel.Range range)
        {
            if (range == null)
            {
                return Array.Empty<Excel.Range>();
            }
            
            // Range.Cells uses 1-based indexing, hence the offset into the 0-based array.
            var cells = new Excel.Range[range.Count];
            for (int i = 1; i <= range.Count; i++)
            {
                cells[i - 1] = range.Cells[i];
            }

            return cells;
        }

        public CellValueItemCollection GetCellValues(RangeInfo rangeInfo)
        {
            if (rangeInfo.IsEmpty)
            {
                throw new ArgumentException("Value can't be empty.", nameof(rangeInfo));
            }

            // Office Value2 property runtime error when only one cell is set
            var readRangeInfo = HandleOneCellUpdate(rangeInfo);

            // Reads Formula rather than Value2, so formula cells come back as their formula text
            // and other cells as their constants.
            return ToCellValueCollection(rangeInfo, (object[,])GetRange(readRangeInfo).Formula);
        }

        public void SetCellValues(CellValueItemCollection cellValues)
        {
            if (cellValues == null)
            {
                throw new ArgumentNullException(nameof(cellValues));
            }

            // Builds a 1-based array to match the arrays Excel uses; cells with no item stay null
            // when the whole block is written at once.
            var values = (object[,])Array.CreateInstance(
                typeof(object),
                new[] { cellValues.RangeInfo.RowCount, cellValues.RangeInfo.ColumnCount },
                new[] { 1, 1 });

            foreach (var cellValueItem in cellValues)
            {
                // Row offset within the block, e.g. cell row 12 with StartRow 10 gives index 3. An
                // item outside RangeInfo makes SetValue throw.
                var i = cellValueItem.CellAddress.Row - cellValues.RangeInfo.StartRow + 1;
                var j = cellValueItem.CellAddress.Column - cellValues.RangeInfo.StartColumn + 1;

                values.SetValue(cellValueItem.CellValue.GetValue<object>(), i, j);
            }

            var range = GetRange(cellValues.RangeInfo);
            range.Value2 = values;
        }

        public Excel.Range GetRange(RangeInfo rangeInfo)
        {
            return sheet.GetRange(rangeInfo.StartRow, rangeInfo.StartColumn, rangeInfo.EndRow, rangeInfo.EndColumn);
        }

        public Excel.Range GetRange(CellAddress cellAddress)
        {
            return sheet.Range[ExcelAddressHelper.GetAddress(cellAddress)];
        }

        private static CellValueItemCollection ToCellValueCollection(RangeInfo rangeInfo, object[,] cellValues)
        {
            var result = new CellValueItemCollection(rangeInfo);

            var firstRow = cellValues.GetLowerBound(0);
            var firstColumn = cellValues.GetLowerBound(1);

            for (var i = firstRow; i <= cellValues.GetUpperBound(0); i++)
            {
                // Maps array indices back to sheet coordinates, e.g. with StartRow 5 and lower
                // bound 1, index 3 gives row 7.
                var overlappedRow = rangeInfo.StartRow + (i - firstRow);
                // Only the requested columns are read, not a column added to read a single cell.
                for (var j = firstColumn; j < firstColumn + rangeInfo.ColumnCount; j++)
                {
                    var overlappedColumn = rangeInfo.StartColumn + (j - firstColumn);
                    var cellValue = cellValues[i, j];
                    // Cells that are null or whose text is empty are skipped, so the collection
                    // holds only non-empty cells.
                    if (!string.IsNullOrEmpty(cellValue?.ToString()))
                    {
                        result.Add(overlappedRow, overlappedColumn, new CellValue<object>(cellValue));
                    }
                }
            }

            return result;
        }

        private static RangeInfo HandleOneCellUpdate(RangeInfo rangeInfo)
        {
            if (rangeInfo.CellCount != 1)
            {
                return rangeInfo;
            }

            // Widens a single-cell range by one column so that Formula returns a two-dimensional
            // array and the cast to object[,] holds; the extra cell's value is not kept.
            return new RangeInfo(
                rangeInfo.StartRow, rangeInfo.StartColumn, rangeInfo.EndRow, rangeInfo.EndColumn + 1);
        }

        private Excel.Range GetRange(string range)
        {
            return GetRange(range, null);
        }

        private Excel.Range GetRange(string range, IEnumerable<CellAddress> addresses)
        {
            return GetRange(range, null, addresses);
        }

        private Excel.Range GetRange(string startAddress, string endAddress, IEnumerable<CellAddress> addresses)
        {
            if (string.IsNullOrEmpty(startAddress))
            {
                throw new ArgumentException($"Value can't be null or empty", nameof(startAddress));
            }

            try
            {
                return sheet.Range[startAddress, endAddress ?? Type.Missing];
            }

            catch (COMException exc) when (exc.HResult == -2146827284)
            {
                if (addresses == null || !addresses.Any())
                {
                    return null;
                }

                // see QM-91398 for the reason. When applying R1C1 to the range address of single cell 
                // (such as "$R$1:$R$1"), an exception may be thrown randomly. It is confirmed by phone call
                // with Excel team member and the cause is too wide area for address can't be applied to 
                // Range.Address property. It always fails if the address contains less than 256 cell,
                // but not strict 255 cells, specific speaking lower bound of failure is 253 cells.
                // However combining the address corresponding to one single cell to one Excel Range 
                // object is a workround to solve the problem!

                var singleCellRange = (Excel.Range)null;
                // Union is seeded with null, so the first call gets a null argument; the result
                // holds every address given, not just the ones in the failed chunk.
                return addresses.Aggregate(singleCellRange, (current, cellAddress) => sheet.Union(current,
                    sheet.GetRange(cellAddress.Row, cellAddress.Column)));
            }
        }
    }
}
