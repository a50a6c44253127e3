// Stand-in for the Range interface of the Excel primary interop assembly
// (Microsoft.Office.Interop.Excel). Excel is a host program and cannot run here; RangeClass is the
// in-memory implementation. Only the members the code calls are declared.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A cell, a row, a column or a selection of cells (one or more rectangular areas) of a worksheet.
    /// </summary>
    public interface Range : IEnumerable
    {
        /// <summary>
        /// Gets the reference of the range:
        /// <c>Address[RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo]</c>.
        /// </summary>
        IndexedProperty<string> Address { get; }

        /// <summary>
        /// Gets the reference of the range.
        /// </summary>
        /// <param name="RowAbsolute"><c>true</c> (the default) for absolute row references.</param>
        /// <param name="ColumnAbsolute"><c>true</c> (the default) for absolute column references.</param>
        /// <param name="ReferenceStyle">The reference style.</param>
        /// <param name="External"><c>true</c> to prefix the workbook and sheet names.</param>
        /// <param name="RelativeTo">Not used by A1 references.</param>
        /// <returns>The reference; areas are separated by commas.</returns>
        string get_Address([Optional] object RowAbsolute, [Optional] object ColumnAbsolute, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null);

        /// <summary>
        /// Gets the number of items: cells, or rows or columns for a range of rows or columns.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the cells of the range.
        /// </summary>
        Range Cells { get; }

        /// <summary>
        /// Gets the number of the first row of the range.
        /// </summary>
        int Row { get; }

        /// <summary>
        /// Gets the number of the first column of the range.
        /// </summary>
        int Column { get; }

        /// <summary>
        /// Gets an item relative to the top-left cell: the cell at (RowIndex, ColumnIndex), or, with
        /// one index, the nth cell (left to right, then down), row or column.
        /// </summary>
        /// <param name="RowIndex">The one-based row index, or the item index.</param>
        /// <param name="ColumnIndex">The one-based column index.</param>
        /// <returns>The range of the item.</returns>
        dynamic this[object RowIndex, [Optional] object ColumnIndex] { get; }

        /// <summary>
        /// Gets the cell at the end of the data block in a direction: <c>End[XlDirection]</c>.
        /// </summary>
        IndexedProperty<Range> End { get; }

        /// <summary>
        /// Gets the cell at the end of the data block in the provided direction, starting from the
        /// top-left cell, as the Ctrl+arrow keys move.
        /// </summary>
        /// <param name="Direction">The direction.</param>
        /// <returns>The cell.</returns>
        Range get_End(XlDirection Direction);

        /// <summary>
        /// Finds the next cell of the range that matches. The LookIn, LookAt and MatchCase settings
        /// are kept by the application and used when they are left out.
        /// </summary>
        /// <param name="What">The value to find.</param>
        /// <param name="After">The cell after which the search starts; by default the top-left cell.</param>
        /// <param name="LookIn">The <see cref="XlFindLookIn"/>.</param>
        /// <param name="LookAt">The <see cref="XlLookAt"/>.</param>
        /// <param name="SearchOrder">Not used by the stand-in: the search runs by rows.</param>
        /// <param name="SearchDirection">The search direction.</param>
        /// <param name="MatchCase"><c>true</c> for a case-sensitive search.</param>
        /// <param name="MatchByte">Not used by the stand-in.</param>
        /// <param name="SearchFormat">Not used by the stand-in.</param>
        /// <returns>The cell found, or <c>null</c>.</returns>
        Range Find(object What, [Optional] object After, [Optional] object LookIn, [Optional] object LookAt, [Optional] object SearchOrder, XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null, object MatchByte = null, object SearchFormat = null);

        /// <summary>
        /// Gets or sets the value of the cells: a value for one cell, a one-based two-dimensional
        /// array for the first area of several cells. A text that starts with '=' is a formula.
        /// </summary>
        dynamic Value2 { get; set; }

        /// <summary>
        /// Gets or sets the formula of the cells, kept as text (the value of a constant cell).
        /// </summary>
        dynamic Formula { get; set; }

        /// <summary>
        /// Gets or sets the value of the cells, as <see cref="Value2"/> does.
        /// </summary>
        dynamic Value { get; set; }

        /// <summary>
        /// Gets the value of the cells.
        /// </summary>
        /// <param name="RangeValueDataType">Not used by the stand-in.</param>
        /// <returns>The value, as <see cref="Value2"/> gives it.</returns>
        dynamic get_Value([Optional] object RangeValueDataType);

        /// <summary>
        /// Sets the value of the cells.
        /// </summary>
        /// <param name="RangeValueDataType">Not used by the stand-in.</param>
        /// <param name="value">The value, as <see cref="Value2"/> takes it.</param>
        void set_Value([Optional] object RangeValueDataType, object value);

        /// <summary>
        /// Gets or sets the number format of the cells (the first cell's when read).
        /// </summary>
        dynamic NumberFormat { get; set; }

        /// <summary>
        /// Gets or sets the name of the cell style (the first cell's when read).
        /// </summary>
        dynamic Style { get; set; }

        /// <summary>
        /// Gets the font of the cells.
        /// </summary>
        Font Font { get; }

        /// <summary>
        /// Gets the fill of the cells.
        /// </summary>
        Interior Interior { get; }

        /// <summary>
        /// Gets <c>true</c> when every cell holds a formula, <c>false</c> when none does and
        /// <c>null</c> for a mix.
        /// </summary>
        dynamic HasFormula { get; }

        /// <summary>
        /// Gets the columns of the range; its items are columns.
        /// </summary>
        Range Columns { get; }

        /// <summary>
        /// Gets the rows of the range; its items are rows.
        /// </summary>
        Range Rows { get; }

        /// <summary>
        /// Gets the whole rows of the range.
        /// </summary>
        Range EntireRow { get; }

        /// <summary>
        /// Gets the range resized from its top-left cell: <c>Resize[RowSize, ColumnSize]</c>.
        /// </summary>
        IndexedProperty<Range> Resize { get; }

        /// <summary>
        /// Gets the range resized from its top-left cell.
        /// </summary>
        /// <param name="RowSize">The number of rows; by default the same.</param>
        /// <param name="ColumnSize">The number of columns; by default the same.</param>
        /// <returns>The resized range.</returns>
        Range get_Resize([Optional] object RowSize, [Optional] object ColumnSize);

        /// <summary>
        /// Gets the range moved by rows and columns: <c>Offset[RowOffset, ColumnOffset]</c>.
        /// </summary>
        IndexedProperty<Range> Offset { get; }

        /// <summary>
        /// Gets the range moved by rows and columns.
        /// </summary>
        /// <param name="RowOffset">The rows to move down (negative: up); by default 0.</param>
        /// <param name="ColumnOffset">The columns to move right (negative: left); by default 0.</param>
        /// <returns>The moved range.</returns>
        Range get_Offset([Optional] object RowOffset, [Optional] object ColumnOffset);

        /// <summary>
        /// Adds one outline level to the rows of the range.
        /// </summary>
        /// <returns><c>true</c>.</returns>
        dynamic Group([Optional] object Start, [Optional] object End, [Optional] object By, [Optional] object Periods);

        /// <summary>
        /// Removes one outline level from the rows of the range.
        /// </summary>
        /// <returns><c>true</c>.</returns>
        dynamic Ungroup();

        /// <summary>
        /// Gets the worksheet of the range.
        /// </summary>
        Worksheet Worksheet { get; }

        /// <summary>
        /// Gets the application.
        /// </summary>
        Application Application { get; }

        /// <summary>
        /// Gets the worksheet of the range.
        /// </summary>
        dynamic Parent { get; }

        /// <summary>
        /// Gets the cells of a kind within the range.
        /// </summary>
        /// <param name="Type">The kind of cells.</param>
        /// <param name="Value">Not used by the stand-in.</param>
        /// <returns>The cells; Excel fails when there are none.</returns>
        Range SpecialCells(XlCellType Type, [Optional] object Value);

        /// <summary>
        /// Gets the number of items, as <see cref="Count"/> does, without its limit.
        /// </summary>
        dynamic CountLarge { get; }

        /// <summary>
        /// Gets the note of the first cell, or <c>null</c> when it has none.
        /// </summary>
        Comment Comment { get; }

        /// <summary>
        /// Adds a note to the first cell.
        /// </summary>
        /// <param name="Text">The text of the note.</param>
        /// <returns>The note.</returns>
        Comment AddComment([Optional] object Text);

        /// <summary>
        /// Removes the notes of the cells.
        /// </summary>
        void ClearComments();

        /// <summary>
        /// Selects the range, which becomes the selection of its sheet.
        /// </summary>
        /// <returns><c>true</c>.</returns>
        dynamic Select();

        /// <summary>
        /// Removes the formatting of the cells.
        /// </summary>
        /// <returns><c>true</c>.</returns>
        dynamic ClearFormats();

        /// <summary>
        /// Removes the contents, formatting and notes of the cells.
        /// </summary>
        /// <returns><c>true</c>.</returns>
        dynamic Clear();

        /// <summary>
        /// Removes the contents of the cells.
        /// </summary>
        /// <returns><c>true</c>.</returns>
        dynamic ClearContents();

        /// <summary>
        /// Gets the rectangular areas of the range.
        /// </summary>
        Areas Areas { get; }

        /// <summary>
        /// Gets the data validation of the cells.
        /// </summary>
        Validation Validation { get; }

        /// <summary>
        /// Gets or sets the height of the rows (the first row's when read), in points.
        /// </summary>
        dynamic RowHeight { get; set; }

        /// <summary>
        /// Gets the height of the range, in points.
        /// </summary>
        dynamic Height { get; }

        /// <summary>
        /// Gives the rows of the range their standard height.
        /// </summary>
        /// <returns><c>true</c>.</returns>
        dynamic AutoFit();

        /// <summary>
        /// Inserts cells the size of the first area, moving the cells at and below it down.
        /// </summary>
        /// <param name="Shift">Only <see cref="XlInsertShiftDirection.xlShiftDown"/> is supported.</param>
        /// <param name="CopyOrigin">Not used by the stand-in: inserted cells have no format.</param>
        /// <returns><c>true</c>.</returns>
        dynamic Insert([Optional] object Shift, [Optional] object CopyOrigin);

        /// <summary>
        /// Deletes the cells of the first area, moving the cells below up.
        /// </summary>
        /// <param name="Shift">Only <see cref="XlDirection.xlUp"/> (the default) is supported.</param>
        /// <returns><c>true</c>.</returns>
        dynamic Delete([Optional] object Shift);
    

        /// <summary>
        /// Gets or sets the width of the columns (the first column's when read).
        /// </summary>
        dynamic ColumnWidth { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rows (or columns) of the range are hidden.
        /// </summary>
        dynamic Hidden { get; set; }

        /// <summary>
        /// Gets the whole columns of the range.
        /// </summary>
        Range EntireColumn { get; }

        /// <summary>
        /// Gets <c>true</c> when every cell is part of an array formula, <c>false</c> when none is, and DBNull for a mix.
        /// </summary>
        dynamic HasArray { get; }

        /// <summary>
        /// Gets or sets the array formula of the cells.
        /// </summary>
        dynamic FormulaArray { get; set; }

        /// <summary>
        /// Gets the reference of the range in the language of the user.
        /// </summary>
        string get_AddressLocal(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null);

        /// <summary>
        /// Turns the autofilter of the range on or off, or filters one of its columns.
        /// </summary>
        dynamic AutoFilter(object Field = null, object Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd, object Criteria2 = null, object VisibleDropDown = null);

        /// <summary>
        /// Gets the outline level of the rows (or columns): 1 when not grouped, DBNull for a mix.
        /// </summary>
        dynamic OutlineLevel { get; }

        /// <summary>
        /// Sorts the rows (or, oriented by rows, the columns) of the range by the values of the key cells.
        /// </summary>
        dynamic Sort(object Key1 = null, XlSortOrder Order1 = XlSortOrder.xlAscending, object Key2 = null, object Type = null, XlSortOrder Order2 = XlSortOrder.xlAscending, object Key3 = null, XlSortOrder Order3 = XlSortOrder.xlAscending, XlYesNoGuess Header = XlYesNoGuess.xlNo, object OrderCustom = null, object MatchCase = null, XlSortOrientation Orientation = XlSortOrientation.xlSortRows, XlSortMethod SortMethod = XlSortMethod.xlPinYin, XlSortDataOption DataOption1 = XlSortDataOption.xlSortNormal, XlSortDataOption DataOption2 = XlSortDataOption.xlSortNormal, XlSortDataOption DataOption3 = XlSortDataOption.xlSortNormal);

        /// <summary>
        /// Gets or sets the indent level of the cells (the first cell's when read).
        /// </summary>
        dynamic IndentLevel { get; set; }

        /// <summary>
        /// Fills the cells of the range from its top row; relative row references of formulas move along.
        /// </summary>
        dynamic FillDown();

        /// <summary>
        /// Fills the cells of the range from its left column; relative column references of formulas move along.
        /// </summary>
        dynamic FillRight();
    }
}
