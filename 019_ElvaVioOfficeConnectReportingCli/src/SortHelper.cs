using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Clients.Excel;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    /// <summary>
    /// This class performs multicolumn and multirow sorting. It sorts ranges such as hierarchies and groups.
    /// </summary>
    /// <typeparam name="T"> Type of IEquatable object.</typeparam>
    internal class SortHelper<T> where T : IEquatable<T>
    {
        /// <summary>
        /// The sort key row and column are placed first on the sheet, so that inserting them moves
        /// every data cell by exactly one.
        /// </summary>
        private const int SortOrderRowIndex = 1;
        private const int SortOrderColumnIndex = 1;
        /// <summary>
        /// HRESULT that Excel returns when an insert or sort operation fails. Only this code is
        /// caught; any other COM error propagates.
        /// </summary>
        private const int ExcelOperationFailedHResult = -2146827284;

        private readonly Worksheet worksheet;
        private readonly RangeHelper rangeHelper;

        public SortHelper(Worksheet worksheet)
        {
            this.worksheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));

            this.rangeHelper = new RangeHelper(this.worksheet);
        }

        /// <summary>
        /// Sorts each of the ranges specified. Ranges might be not sorted if sorting is not needed or sorting did not succeed.
        /// They will not be present in the resulting collection.
        /// </summary>
        /// <param name="ranges"> The collection of ranges to be sorted.</param>
        /// <returns> Sorted ranges.</returns>
        public RowColumnRangeCollection<T> SortRanges(IEnumerable<RowColumnRange<T>> ranges)
        {
            // An empty input is rejected rather than returning an empty collection.
            if (ranges.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(ranges));
            }

            var sortedRanges = new RowColumnRangeCollection<T>();

            // Row ranges and column ranges need different temporary cells (a column or a row), so
            // each kind is handled in its own pass with one insert and one delete.
            foreach (var groupedRanges in ranges.GroupBy(r => r.IsRowRange))
            {
                SortRanges(groupedRanges.Key, groupedRanges, sortedRanges);
            }

            return sortedRanges;
        }

        private void SortRanges(bool isRow, IEnumerable<RowColumnRange<T>> ranges, RowColumnRangeCollection<T> sortedRanges)
        {
            try
            {
                // Insert a temporary column (for row ranges) or row (for column ranges) at the beginning of the sheet.
                // It holds the sort order mapping for the actual range (original index of each location),
                // this is needed because Excel's sort API does not report resulted sort order. 
                if (isRow)
                {
                    // Inserting at index 1 shifts the whole sheet right by one column. Locations
                    // therefore have to be resolved to cell addresses after this insert and before
                    // the delete in the finally block.
                    worksheet.Columns[SortOrderColumnIndex].Insert();
                }
                else
                {
                    worksheet.Rows[SortOrderRowIndex].Insert();
                }
            }
            catch (COMException ex) when (ex.HResult == ExcelOperationFailedHResult)
            {
                // Ignore exception. There is an issue in Excel that applies wrong formatting in case
                // when inserting occurs at the beginning of the range aligned to it (see AC-102115)
                // Custom formatting is not transferred to the new inserted range and gets lost.
                // As a workaround let's don't apply any changes on inserted cells in this case.
                 Logger.LogException(ex);

                // If the insert fails, none of the ranges of this kind are sorted, and the delete
                // in the finally block is never reached.
                return;
            }

            try
            {
                foreach (var range in ranges)
                {
                    if (SortRange(isRow, range, out var sortedRange))
                    {
                        sortedRanges.Add(sortedRange);
                    }
                }
            }
            finally
            {
                // Always remove temporary cells
                if (isRow)
                {
                    // This runs even if a sort or a key read throws, so the sheet never keeps the
                    // extra column or row.
                    worksheet.Columns[SortOrderColumnIndex].Delete();
                }
                else
                {
                    worksheet.Rows[SortOrderRowIndex].Delete();
                }
            }
        }

        private bool SortRange(bool isRow, RowColumnRange<T> inputRange, out RowColumnRange<T> outputRange)
        {
            outputRange = null;

            // With fewer than two locations there is no order to change, so the range is left out
            // of the result.
            if (inputRange.Locations.Count < 2)
            {
                return false;
            }
 
            var sortOrderRangeInfo = SetSortOrder(isRow, inputRange);

            // When sorting is skipped or fails, the range is left out of the result and its
            // locations keep their current order.
            if (!TrySort(isRow, sortOrderRangeInfo))
            {
                return false;
            }

            var sortedLocations = new List<Locations.Location>();

            // Maps each location's original position to the location. Positions are 0..Count-1 and
            // unique, so duplicate locations in the input still get distinct keys.
            var locationsDictionary = inputRange.Locations.Select((Location, SortOrder) => (Location, SortOrder)).ToDictionary(p => p.SortOrder, p => p.Location);

            foreach (var sortOrderItem in rangeHelper.GetCellValues(sortOrderRangeInfo))
            {
                // Keys are parsed with the invariant culture because they were written as plain
                // integers, and a culture-specific parse could read them differently.
                var sortOrder = int.Parse(sortOrderItem.CellValue.GetValue<string>(), CultureInfo.InvariantCulture);

                // The key written into each cell is the location's original index, so reading the
                // keys back in sheet order after sorting gives the locations in their new order.
                // E.g. keys read as 2, 0, 1 yield locations [2], [0], [1].
                sortedLocations.Add(locationsDictionary[sortOrder]);
            }

            outputRange = new RowColumnRange<T>(inputRange.Id, sortedLocations);

            return true;
        }

        private RangeInfo SetSortOrder(bool isRow, RowColumnRange<T> range)
        {
            // Cell addresses in the original order of the locations.
            List<CellAddress> originalCellAddresses = range.Locations.Select(l => l.GetCellAddress()).ToList();

            // Ascending order
            List<CellAddress> cellAddresses = originalCellAddresses.OrderBy(ca => ca).ToList();

            // First and last come from the ascending order, not from the input order, so the range
            // is bounded correctly even when the locations are not listed top to bottom.
            CellAddress firstCell = cellAddresses.First();
            CellAddress lastCell = cellAddresses.Last();

            RangeInfo sortOrderRangeInfo;
            CellValueItemCollection sortOrderCellValueItems;

            if (isRow)
            {
                // The key column spans from the topmost to the bottommost location, so it also
                // covers any rows between them that hold no location; those cells get no key
                // value.
                sortOrderRangeInfo = new RangeInfo(firstCell.Row, SortOrderColumnIndex, lastCell.Row, SortOrderColumnIndex);
                sortOrderCellValueItems = new CellValueItemCollection(sortOrderRangeInfo);

                // Key is a sort order, e.g. sort order # 10 is assigned to cell A9.
                sortOrderCellValueItems.AddRange(originalCellAddresses.Select(
                    (ca, i) => new CellValueItem(new CellAddress(ca.Row, SortOrderColumnIndex),
                        new CellValue<int>(i))));
            }
            else
            {
                sortOrderRangeInfo = new RangeInfo(SortOrderRowIndex, firstCell.Column, SortOrderRowIndex, lastCell.Column);
                sortOrderCellValueItems = new CellValueItemCollection(sortOrderRangeInfo);

                // Key is a sort order, e.g. sort order # 10 is assigned to cell X9.
                sortOrderCellValueItems.AddRange(originalCellAddresses.Select(
                    (ca, i) => new CellValueItem(new CellAddress(SortOrderRowIndex, ca.Column),
                        new CellValue<int>(i))));
            }

            rangeHelper.SetCellValues(sortOrderCellValueItems);

            return sortOrderRangeInfo;
        }

        private bool TrySort(bool isRow, RangeInfo sortOrderRangeInfo)
        {
            Range GetFirstSortOrderCell() =>
                worksheet.Cells[sortOrderRangeInfo.StartRow, sortOrderRangeInfo.StartColumn];

            try
            {
                if (isRow)
                {
                    // Column 0 in both addresses makes this span whole rows from the first to the
                    // last key row, so every column, the key column included, is sorted.
                    var dataRange = worksheet.Range[ExcelAddressHelper.GetAddress(new CellAddress(sortOrderRangeInfo.StartRow, 0), new CellAddress(sortOrderRangeInfo.EndRow, 0))];

                    // A DBNull outline level means the rows do not all share one level, and the
                    // range is then left unsorted.
                    if (dataRange.EntireRow.OutlineLevel is DBNull)
                    {
                        return false;
                    }

                    // Sorting on the key column in ascending order restores the key order. Each
                    // location's whole row moves, so its key moves with it and still identifies it
                    // afterwards.
                    dataRange.Sort(
                        Key1:                GetFirstSortOrderCell(),
                        Order1:              XlSortOrder.xlAscending,
                        Key2:                Type.Missing,
                        Type:                Type.Missing,
                        Order2:              XlSortOrder.xlAscending,
                        Key3:                Type.Missing,
                        Order3:              XlSortOrder.xlAscending,
                        Header:              XlYesNoGuess.xlNo,
                        OrderCustom:         Type.Missing,
                        MatchCase:           Type.Missing,
                        Orientation:         XlSortOrientation.xlSortColumns,
                        SortMethod:          XlSortMethod.xlPinYin,
                        DataOption1:         XlSortDataOption.xlSortNormal,
                        DataOption2:         XlSortDataOption.xlSortNormal,
                        DataOption3:         XlSortDataOption.xlSortNormal);
                }
                else
                {
                    // Row 0 in both addresses makes this span whole columns, so the key row moves
                    // together with the data.
                    var dataRange = worksheet.Range[ExcelAddressHelper.GetAddress(new CellAddress(0, sortOrderRangeInfo.StartColumn), new CellAddress(0, sortOrderRangeInfo.EndColumn))];

                    if (dataRange.EntireColumn.OutlineLevel is DBNull)
                    {
                        return false;
                    }

                    dataRange.Sort(
                        Key1:                GetFirstSortOrderCell(),
                        Order1:              XlSortOrder.xlAscending,
                        Key2:                Type.Missing,
                        Type:                Type.Missing,
                        Order2:              XlSortOrder.xlAscending,
                        Key3:                Type.Missing,
                        Order3:              XlSortOrder.xlAscending,
                        Header:              XlYesNoGuess.xlNo,
                        OrderCustom:         Type.Missing,
                        MatchCase:           Type.Missing,
                        Orientation:         XlSortOrientation.xlSortRows,
                        SortMethod:          XlSortMethod.xlPinYin,
                        DataOption1:         XlSortDataOption.xlSortNormal,
                        DataOption2:         XlSortDataOption.xlSortNormal,
                        DataOption3:         XlSortDataOption.xlSortNormal);
                }

                return true;
            }
            catch (COMException ex) when (ex.HResult == ExcelOperationFailedHResult)
            {
                // Ignore exception. There is an issue in Excel that applies wrong formatting in case
                // when sorting contains empty rows (outlined part) aligned to selected range (see AC-102036)
                // As a workaround let's don't sort non-continuous ranges.
                Logger.LogException(ex);

                return false;
            }
        }
    }
}
