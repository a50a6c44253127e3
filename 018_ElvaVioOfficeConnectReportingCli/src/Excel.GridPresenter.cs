/*
 * Writes collections of cell values into a sheet range. UpdateRangeAsync reads the current range
 * with GetRangeResultAsync, and SetCellResultsAsync writes each new value into the values array. A
 * cell is skipped if it holds a formula, or, without overwrite, if it already has a value. The
 * array is then written back with SetRangeAsync, returning the changed sheet columns and any
 * messages. The synchronous Update overloads block on the async ones. The batch overload runs each
 * item without autofit and fits the union of changed columns once at the end. The shorter
 * overloads default to overwrite true and autofit false.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Locations.Spreadsheet;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

    public abstract class GridPresenter : IGridPresenterAsync
    {
        /// <summary>
        /// Used per range through AutoFitColumnWidthsAsync in UpdateRangeAsync, and once per batch
        /// through AutoFitColumnsAsync.
        /// </summary>
        private readonly IAutoFitColumn autofitColumnHelper;

        protected GridPresenter(IFilterClient filterClient, IAutoFitColumn autofitColumnHelper)
        {
            this.FilterClient = Throw.IfNull(filterClient, nameof(filterClient));
            this.autofitColumnHelper = Throw.IfNull(autofitColumnHelper, nameof(autofitColumnHelper));
        }

        public ReportPresentationResult Update(CellValueItemCollection newCellValues)
        {
            return this.Update(newCellValues, true);
        }

        public ReportPresentationResult Update(CellValueItemCollection newCellValues, bool overwrite)
        {
            return this.Update(newCellValues, overwrite, false);
        }

        public ReportPresentationResult Update(CellValueItemCollection newCellValues, bool overwrite, bool autoFitColumns)
        {
            // Blocks the calling thread; GetAwaiter().GetResult() rethrows the task's exception
            // directly rather than wrapped in an AggregateException.
            return this.UpdateAsync(newCellValues, overwrite, autoFitColumns).GetAwaiter().GetResult();
        }

        public ReportPresentationResult Update(ICellValueItemAggregator batchAggregator, bool overwrite, bool autoFitColumns)
        {
            return this.UpdateAsync(batchAggregator, overwrite, autoFitColumns).GetAwaiter().GetResult();
        }

        public Task<ReportPresentationResult> UpdateAsync(CellValueItemCollection newCellValues)
        {
            return this.UpdateAsync(newCellValues, true, false);
        }

        public async Task<ReportPresentationResult> UpdateAsync(
            CellValueItemCollection newCellValues, bool overwrite, bool autoFitColumns)
        {
            Throw.IfNull(newCellValues, nameof(newCellValues));

            var range = newCellValues.RangeInfo;
            var updateRangeResult =
                await this.UpdateRangeAsync(range, newCellValues, overwrite, autoFitColumns).ConfigureAwait(false);
            return updateRangeResult;
        }

        public async Task<ReportPresentationResult> UpdateAsync(
            ICellValueItemAggregator batchAggregator, bool overwrite, bool autoFitColumns)
        {
            Throw.IfNull(batchAggregator, nameof(batchAggregator));

            // Becomes true once any non-empty item is seen.
            var updating = false;
            var columnsUpdated = new HashSet<int>();

            // Starts empty, so Combine receives an empty sequence when no item yields a result.
            var results = Array.Empty<ReportPresentationResult>().AsEnumerable();

            foreach (var item in batchAggregator.GetCellValueItems())
            {
                if (item.IsNullOrEmpty())
                {
                    continue;
                }

                updating = true;
                // Autofit is passed as false here, so columns are fitted once after the loop
                // rather than once per item.
                var result = await this.UpdateRangeAsync(item.RangeInfo, item, overwrite, false).ConfigureAwait(false);
                // UpdateRangeAsync returns null when the range has no values; such items are
                // skipped.
                if (result == null)
                {
                    continue;
                }

                var updatedColumns = result.Columns;
                if (!updatedColumns.IsNullOrEmpty())
                {
                    // The union means a column touched by several items is fitted only once.
                    columnsUpdated.UnionWith(updatedColumns);
                }

                results = results.Append(result);
            }

            if (updating && autoFitColumns && !columnsUpdated.IsNullOrEmpty())
            {
                await this.autofitColumnHelper.AutoFitColumnsAsync(columnsUpdated).ConfigureAwait(false);
            }

            return ReportPresentationResult.Combine(results);
        }

        /// <summary>
        /// Unlike UpdateRangeAsync, this replaces the whole values array with the given one, with
        /// no formula or overwrite checks, and does not return the messages from SetRangeAsync.
        /// </summary>
        public async Task UpdateAsync(RangeInfo range, IValuesArray value)
        {
            var rangeResult = await this.GetRangeResultAsync(range).ConfigureAwait(false);
            rangeResult.SetValues(value);
            await this.SetRangeAsync(range, rangeResult)
                .ConfigureAwait(false);
        }

        protected IFilterClient FilterClient { get; }

        public abstract Task BoldCellsAsync(IEnumerable<CellAddress> cellAddresses);

        protected abstract Task<RangeResult> GetRangeResultAsync(RangeInfo rangeInfo);

        protected abstract Task<IEnumerable<Reporting.Common.ReportMessage>> SetRangeAsync(RangeInfo rangeInfo, RangeResult rangeResult);

        private async Task<UpdateRangeResult> UpdateRangeAsync(
            RangeInfo range,
            CellValueItemCollection newCellValues,
            bool overwrite,
            bool autofitColumns)
        {
            // The batch overload filters out empty items before calling, so this is reached only
            // through the single-collection UpdateAsync.
            if (newCellValues.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(newCellValues));
            }

            var rangeResult = await this.GetRangeResultAsync(range).ConfigureAwait(false);
            // When there is no current range or it has no values, null is returned. The
            // single-collection UpdateAsync passes that null on to its caller.
            if (rangeResult?.Values == null)
            {
                return null;
            }

            var result = await this.SetCellResultsAsync(newCellValues, rangeResult, range, overwrite).ConfigureAwait(false);
            var updatedColumns = result.Columns;
            if (updatedColumns.Any() && autofitColumns)
            {
                await this.autofitColumnHelper.AutoFitColumnWidthsAsync(updatedColumns).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Converts a sheet address to a 1-based array index relative to the range start. For
        /// example, cell (5,3) in a range starting at row 4, column 2 maps to (2,2).
        /// </summary>
        protected virtual CellAddress GetArrayLocation(CellAddress cellAddress, int startRow, int startColumn)
        {
            return new CellAddress(cellAddress.Row - startRow + 1, cellAddress.Column - startColumn + 1);
        }

        protected virtual async Task<UpdateRangeResult> SetCellResultsAsync(
            CellValueItemCollection newCellValues,
            RangeResult rangeResult,
            RangeInfo rangeInfo,
            bool overwrite)
        {
            Throw.IfNull(rangeResult, nameof(rangeResult));
            Throw.IfNull(newCellValues, nameof(newCellValues));

            var resultsRangeValues = rangeResult.Values;
            var columnsUpdated = new HashSet<int>();
            foreach (var cellValue in newCellValues)
            {
                // Formula cells are never written, whatever the overwrite flag says.
                var isFormula = rangeResult.IsFormula(cellValue.CellAddress);
                if (!isFormula
                    && this.SetCellResultValue(cellValue, resultsRangeValues, overwrite, rangeInfo.StartRow, rangeInfo.StartColumn))
                {
                    // Records the sheet column from the CellAddress, not the array column.
                    columnsUpdated.Add(cellValue.CellAddress.Column);
                }
            }

            // The array is written back even when no cell changed.
            rangeResult.SetValues(resultsRangeValues);
            var messages = await this.SetRangeAsync(rangeInfo, rangeResult).ConfigureAwait(false);
            return new UpdateRangeResult(columnsUpdated, messages);
        }

        protected bool SetCellResultValue(
            CellValueItem item, IValuesArray resultsRangeValues, bool overwrite, int startRow, int startCol)
        {
            Throw.IfNull(item, nameof(item));
            Throw.IfNull(resultsRangeValues, nameof(resultsRangeValues));
            var arrayLocation = this.GetArrayLocation(item.CellAddress, startRow, startCol);
            // The current value is compared as text. A null or empty string counts as an empty
            // cell, so with overwrite false, a cell holding "0" is kept while a cell holding "" is
            // written.
            var currentValue = resultsRangeValues.Values.GetValue(arrayLocation.Row, arrayLocation.Column)?.ToString();
            if (!string.IsNullOrEmpty(currentValue) && !overwrite)
            {
                return false;
            }

            resultsRangeValues.Values.SetValue(item.CellValue.GetValue<object>(), arrayLocation.Row, arrayLocation.Column);
            return true;
        }
    }
}
