using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Interface for Worksheet Client. This interface acts as a layer between the workbook and the Spreadsheet APIs or store APIs like WorksheetProperty APIs.
    /// </summary>
    /// <remarks>
    /// All finders of the locations will be handled in the Worksheet client with the unitization of LocationInfo in Locations library and it makes the calls to the spreadsheet APIs accordingly.
    /// </remarks>
    public interface IWorksheetClient : IWorksheetClientAsync
    {
        /// <summary>
        /// Triggered when the selection is changed.
        /// </summary>
        event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// Triggered when the sheet is changed.
        /// </summary>
        event EventHandler<WorksheetChangedEventArgs> SheetChanged;

        /// <summary>
        /// Triggered when the formula of a cell in a worksheet is calculated
        /// </summary>
        event EventHandler<WorksheetChangedEventArgs> SheetCalculated;

        /// <summary>
        /// Provides access to the underlying Grid matrix.
        /// </summary>
        IGridPresenter GridPresenter { get; }

        /// <summary>
        /// Gets or sets the name of the Worksheet
        /// 
        /// If the value being set is the same as the existing name, no action is taken.
        /// If the value being set is invalid, an ArgumentException is thrown.
        /// </summary>
        string SheetName { get; set; }

        /// <summary>
        /// Gets the index of the worksheet in the parent workbook.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Returns whether this is a Reporting Sheet or not.
        /// </summary>
        bool IsReportingSheet { get; }

        /// <summary>
        /// The absolute maximum number of rows that can be stored in the underlying workbook's worksheet.  This is a constant value so it is cached in the client.
        /// </summary>
        int MaximumNumberOfRows { get; }

        /// <summary>
        /// The absolute maximum number of columns that can be stored in the underlying workbook's worksheet.  This is a constant value so it is cached in the client.
        /// </summary>
        int MaximumNumberOfColumns { get; }

        /// <summary>
        /// Returns the highest row index on the Worksheet
        /// </summary>
        int LastUsedRow { get; }

        /// <summary>
        /// Returns the highest column index on the Worksheet
        /// </summary>
        int LastUsedColumn { get; }
        /// <summary>
        /// Returns the bookname.
        /// </summary>
        string BookName { get; }

        /// <summary>
        /// Gets the Grid formatter.
        /// </summary>
        IGridFormatter GridFormatter { get; }

        /// <summary>
        /// Returns an IFilterClient which provides access to the spreadsheet's filter.
        /// </summary>
        IFilterClient GetExcelFilterClient();

        /// <summary>
        /// Returns an IGridPresenter which provides access to the grid values. 
        /// On Excel, this presenter directly interacts with Excel. 
        /// If Google sheets, a cached copy of the underlying data is returned and updated as needed.
        /// </summary>
        IEmptyGridPresenter GetEmptyGridPresenter();

        /// <summary>
        /// Returns an IGridPresenter which provides access to the grid values. 
        /// On Excel, this presenter directly interacts with Excel. 
        /// If Google sheets, a cached copy of the undferlying data is returned and updated as needed.
        /// </summary>
        /// <param name="applicationClient">The target application in which the view should be resized on view changes and refreshed on data changes</param>
        IEmptyGridPresenter GetEmptyGridPresenter(ISpreadsheetApplicationClient applicationClient);

        /// <summary>
        /// Gets the WorksheetLocationProvider which represents locations in this worksheet.
        /// </summary>
        ILocationProvider WorksheetLocationProvider { get; }

        /// <summary>
        /// Gets the sheet id. This is only supported for google sheet. 
        /// For Excel sheet suitable document property client should be used for getting Excel sheet id.
        /// </summary>
        Guid GetSheetId();

        /// <summary>
        /// Sets the sheet id; the matching getter documents sheet ids as supported only for Google
        /// Sheets, so the same limit is likely to apply here.
        /// </summary>
        void SetSheetId(Guid value);

        /// <summary>
        /// Sets focus to the worksheet line representation within its environment. 
        /// This should not be necessary in environments with persistent worksheet representation, but may be necessary in environments with transient representation.
        /// </summary>
        void Focus();

        /// <summary>
        /// Selects the cell at the given row and column index
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        void SelectCell(int row, int column);

        /// <summary>
        /// Selects the locations in the same grid as the range
        /// </summary>
        /// <remarks>A location in a different grid is silently ignored</remarks>
        void SelectLocation(ILocationInfo locationInfo);

        /// <summary>
        /// Selects a region marked by the corners of the two coordinates specified.
        /// </summary>
        void SelectRegion(ILocationInfo first, ILocationInfo second);

        /// <summary>
        /// Inserts the given number of rows that contain only formulas copied from row above it.
        /// </summary>
        /// <param name="baseRow">The row after which rows are to be inserted</param>
        /// <param name="count">Number of rows to insert</param>
        void InsertRows(int baseRow, int count);

        /// <summary>
        /// Inserts the given number of columns that contain only formulas copied from column on the left.
        /// </summary>
        /// <param name="baseColumn">The column after which columns are to be inserted.</param>
        /// <param name="count">Number of columns to insert.</param>
        void InsertColumns(int baseColumn, int count);

        /// <summary>
        /// Deletes the given locations.
        /// </summary>
        /// <param name="locations"></param>
        void Delete(IEnumerable<ILocationInfo> locations);

        /// <summary>
        /// Removes this worksheet client from the workbook instance of it.
        /// </summary>
        void DeleteSheet();

        /// <summary>
        /// Insert rows or columns at the given location and moves the cells of its contents. 
        /// </summary>        
        /// <param name="location">The location to add rows or columns above it </param>
        /// <param name="count">Count of rows or columns to add</param>
        /// <param name="fillFormulas">Whether the newly added location should be having its formula from the append location or not</param>
        /// <returns>True if insert was success, false otherwise.</returns>
        bool InsertRowsOrColumnsAfter(ILocationInfo location, int count, bool fillFormulas);

        /// <summary>
        /// Insert rows or columns on a given location
        /// </summary>
        /// <param name="location">The location to add rows or columns.</param>
        /// <param name="count">Count of rows or columns to add.</param>
        /// <param name="fillFormulas">A boolean to set if the row after which its inserted, copies the formula to the row inserted (true) or not (false)</param>
        bool InsertRowsOrColumns(ILocationInfo location, int count, bool fillFormulas);

        /// <summary>
        /// Insert rows or columns after a location and does not fill formulas.
        /// </summary>
        /// <param name="location"></param>
        /// <param name="count"></param>
        bool InsertRowsOrColumnsAfter(ILocationInfo location, int count);

        /// <summary>
        /// Sets the visibility of the given cells if they are in a row or column.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="isVisible"></param>
        void SetVisibility(IEnumerable<CellAddress> address, bool isVisible);

        /// <summary>
        /// Gets whether the worksheet is protected or not.
        /// </summary>
        bool IsProtected { get; }

        /// <summary>
        /// Gets the sheet type of the sheet (ie.. reporting sheet/ non reporting sheet etc.)
        /// </summary>
        SheetType SheetType { get; }

        /// <summary>
        /// Determines if the cell has a formula.
        /// </summary>
        /// <param name="address"></param>
        bool HasFormula(CellAddress address);

        /// <summary>
        /// Sorts a collection of ranges based upon their floating cell fields
        /// </summary>
        /// <returns></returns>
        RowColumnRangeCollection<T> Sort<T>(RowColumnRangeCollection<T> ranges) where T : IEquatable<T>;

        /// <summary>
        /// Gets the indent level.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        int GetIndentLevel(CellAddress address);

        /// <summary>
        /// Sets the indent level.
        /// </summary>
        /// <param name="addresses"></param>
        /// <param name="indentLevel"></param>
        void SetIndentLevel(IEnumerable<CellAddress> addresses, int indentLevel);
        /// <summary>
        /// Gets a range client over the given locations.
        /// </summary>
        IRangeClient GetRangeClient(IEnumerable<Location> locations);
    }
}
