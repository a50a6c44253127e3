using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Synchronous grid writes; the async counterparts are inherited.
    /// </summary>
    public interface IGridPresenter : IGridPresenterAsync
    {
        /// <summary>
        /// Updates just the values within the client spreadsheet.
        /// </summary>
        /// <param name="newCellValues">The cell address and formatting that needs to be updated or the diff between the previous and current grid.</param>
        /// <param name="overwrite">If true, unchanged cells are cleared and replaced by changed and new cells; if false, just changed cells are replaced and new cells inserted.</param>
        /// <param name="autoFitColumns"> If true column would be fit automatically.</param>
        ReportPresentationResult Update(CellValueItemCollection newCellValues, bool overwrite, bool autoFitColumns);

        /// <summary>
        /// Updates just the values within the client spreadsheet.
        /// </summary>
        /// <param name="batchAggregator">The aggregated report into cell address and formatting that needs to be updated or the diff between the previous and current grid.</param>
        /// <param name="overwrite">If true, unchanged cells are cleared and replaced by changed and new cells; if false, just changed cells are replaced and new cells inserted.</param>
        /// <param name="autoFitColumns"> If true column would be fit automatically.</param>
        ReportPresentationResult Update(ICellValueItemAggregator batchAggregator, bool overwrite, bool autoFitColumns);

        /// <summary>
        /// Updates just the values within the client spreadsheet.
        /// </summary>
        /// <param name="newCellValues">The cell address and formatting that needs to be updated or the diff between the previous and current grid.</param>
        ReportPresentationResult Update(CellValueItemCollection newCellValues);

        /// <summary>
        /// Updates just the values within the client spreadsheet.
        /// </summary>
        /// <param name="newCellValues">The cell address and formatting that needs to be updated or the diff between the previous and current grid.</param>
        /// <param name="overwrite">If true, unchanged cells are cleared and replaced by changed and new cells; if false, just changed cells are replaced and new cells inserted.</param>
        ReportPresentationResult Update(CellValueItemCollection newCellValues, bool overwrite);

        /// <summary>
        /// Updates the provided range with provided value.
        /// </summary>
        /// <param name="range">Range to update.</param>
        /// <param name="value">New value.</param>
        void Update(RangeInfo range, IValuesArray value);

        /// <summary>
        /// Applies bold formatting to the given cells only.
        /// </summary>
        void BoldCells(IEnumerable<CellAddress> cellAddresses);

        /// <summary>
        /// Applies the colour held in the given range format to the listed cells.
        /// </summary>
        void SetColor(IEnumerable<CellAddress> addresses, RangeFormat format);

        /// <summary>
        /// Reads the current formatting of a single cell.
        /// </summary>
        RangeFormat GetFormatting(CellAddress cellAddress);
        
        /// <summary>
        /// Adds a note attached to the given cell.
        /// </summary>
        void AddCellNote(CellAddress cellAddress, string note);
    }
}
