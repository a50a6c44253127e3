using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// This is an async version of the <seealso cref="IWorksheetClient"/>.
    /// </summary>
    /// <remarks>
    /// In the WorksheetClient layer, except for the IWorksheetClient, AppClient and the Store Clients(which are not async) the async versions of rest of the interface methods are marked respectively.
    /// </remarks>
    public interface IWorksheetClientAsync
    {
        /// <summary>
        /// Gets the first column number that a grid could occupy in a worksheet
        /// </summary>
        int FirstColumn { get; }

        /// <summary>
        /// Evaluates a formula.
        /// </summary>
        Task<string> EvaluateAsync(string formula);

        /// <summary>
        /// Gets the sheet name asynchronously
        /// </summary>
        Task<string> GetSheetNameAsync();

        /// <summary>
        /// Sets the sheet name asynchronously
        /// </summary>
        /// <param name="newSheetName"></param>
        Task SetSheetNameAsync(string newSheetName);

        /// <summary>
        /// Gets the visibility of the Sheet.
        /// </summary>
        Task<SheetVisibility> GetSheetVisibilityAsync();

        /// <summary>
        /// Sets the visibility of the Sheet.
        /// </summary>
        /// <param name="visibility"></param>
        Task SetSheetVisibilityAsync(SheetVisibility visibility);

        /// <inheritdoc cref="IWorksheetClient.SetVisibility(IEnumerable{CellAddress}, bool)"/>
        Task SetVisibilityAsync(IEnumerable<CellAddress> address, bool isVisible);

        /// <summary>
        /// Deletes the underlying Worksheet
        /// </summary>
        Task DeleteSheetAsync();

        /// <inheritdoc cref="IWorksheetClient.IsProtected"/>
        Task<bool> IsProtectedAsync();

        /// <summary>
        /// Provides access to the underlying Grid matrix.
        /// </summary>
        IGridPresenterAsync GridPresenter { get; }

        /// <summary>
        /// Get value provider for a RangeInfo
        /// </summary>
        /// <param name="rangeInfo">The range</param>
        IGridValueProvider GetGridValueProvider(RangeInfo rangeInfo);

        /// <summary>
        /// Gets the last used column async
        /// </summary>
        Task<int> GetLastUsedColumnAsync();

        /// <summary>
        /// Gets the Maximum number of columns async
        /// </summary>
        Task<int> GetMaximumNumberOfColumnsAsync();

        /// <summary>
        /// Gets the last used row async
        /// </summary>
        Task<int> GetLastUsedRowAsync();

        /// <summary>
        /// Gets the Maximum number of rows async
        /// </summary>
        Task<int> GetMaximumNumberOfRowsAsync();

        /// <summary>
        /// Gets the last used row for given range async
        /// </summary>
        Task<int> GetLastUsedRowForRangeAsync(RangeInfo rangeInfo);

        /// <summary>
        /// Clears formatting and contents of the underlying worksheet.
        /// </summary>
        Task ClearAllAsync();

        /// <summary>
        /// Clears formatting and contents of the supplied locations.
        /// </summary>
        /// <param name="ranges"></param>
        Task ClearAsync(params RangeInfo[] ranges);

        /// <summary>
        /// Deletes the given ranges.
        /// </summary>
        Task<bool> DeleteAsync(DeleteDirection direction, params RangeInfo[] ranges);

        /// <summary>
        /// Deletes the given ranges.
        /// </summary>
        Task<bool> DeleteAsync(DeleteDirection direction, params string[] ranges);

        /// <summary>
        /// Gets the cells count.
        /// </summary>
        Task<int> GetCellsCountAsync(RangeInfo range);

        /// <summary>
        /// Gets the cells count.
        /// </summary>
        Task<int> GetCellsCountAsync(string range);

        /// <summary>
        /// Gets the id for the worksheet async
        /// </summary>
        Task<Guid> GetSheetIdAsync();

        /// <summary>
        /// Determine whether the worksheet is a reporting sheet or not.
        /// </summary>
        Task<bool> IsReportingSheetAsync();

        /// <summary>
        /// Get the value associated with worksheet document properties. Cleared sheet as one case where property wont exist but still continue the execution.
        /// </summary>
        Task<string> GetWorksheetPropertyAsync(string propertyName);

        /// <summary>
        /// Set value associated with worksheet document properties. This API allow duplicate key name entries and uses LAST match rule, when reading back the value.
        /// </summary>
        Task SetWorksheetPropertyAsync(string propertyName, string value);

        /// <summary>
        /// Removes reporting document properties async. needed when users are trying to clear the reporting sheet alone.
        /// </summary>
        Task RemoveReportingSheetPropertiesAsync();

        /// <summary>
        /// Initializes the location map on the respective location sheets for given worksheet.
        /// </summary>
        Task InitializeLocationMapAsync();

        /// <summary>
        /// Sets the sheet id. This is specifically supported for google sheets alone. For Excel document's reporting sheet properties.
        /// </summary>
        Task SetSheetIdAsync(Guid value);

        /// <summary>
        /// Gets the sheet index asynchronously. 
        /// </summary>        
        Task<int> GetSheetIndexAsync();

        /// <summary>
        /// Inserts the given number of rows that contain only formulas copied from row above it.
        /// </summary>
        Task InsertRowsAsync(int baseRow, int count);

        /// <summary>
        /// Get an identifier that represents this worksheet's name and index.
        /// </summary>
        /// <returns></returns>
        string GetSheetIdentifier();

        /// <summary>
        /// Takes a list of cell addresses and returns the ones that have a formula.
        /// </summary>
        Task<IEnumerable<CellAddress>> GetFormulaCellsAsync(IEnumerable<CellAddress> cellAddresses, CancellationToken cancellation);
    }
}
