using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Awaitable grid writes for callers that must not block.
    /// </summary>
    public interface IGridPresenterAsync
    {
        /// <summary>
        /// Updates and autofits the spreadsheet per the overwrite and autofit parameters
        /// </summary>
        /// <param name="overwrite">Removes all content before the update</param>
        /// <param name="autoFitColumns">If true the report is autofitted</param>
        Task<ReportPresentationResult> UpdateAsync(CellValueItemCollection newCellValues, bool overwrite,
            bool autoFitColumns);

        /// <summary>
        /// Updates and autofits the spreadsheet per the overwrite and autofit parameters
        /// </summary>
        /// <param name="overwrite">Removes all content before the update</param>
        /// <param name="autoFitColumns">If true the report is autofitted</param>
        Task<ReportPresentationResult> UpdateAsync(ICellValueItemAggregator batchAggregator, bool overwrite,
            bool autoFitColumns);

        /// <summary>
        /// Updates the spreadsheet without explicitly autofitting the spreadsheet
        /// </summary>
        Task<ReportPresentationResult> UpdateAsync(CellValueItemCollection newCellValues);
        /// <summary>
        /// Update the range with provided value.
        /// </summary>
        /// <param name="range">Range to update.</param>
        /// <param name="value">Value to set.</param>
        Task UpdateAsync(RangeInfo range, IValuesArray value);

        /// <summary>
        /// Awaitable form of bolding the given cells.
        /// </summary>
        Task BoldCellsAsync(IEnumerable<CellAddress> cellAddresses);        
    }
}
