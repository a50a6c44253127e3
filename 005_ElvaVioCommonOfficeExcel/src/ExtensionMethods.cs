using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common.Spreadsheet;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// Excel extension methods.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// The wait time between attempts to update Excel spreadsheet in milliseconds.
        /// </summary>
        private const int WaitTimeBetweenAttemptsToUpdateExcelInMilliseconds = 200;

        /// <summary>
        /// Returns an enumerable collection that contains link sources that have
        /// non-null values whose SheetName is also non-null or non empty.
        /// </summary>
        /// <param name="linkSources">
        /// The collection to filter.
        /// </param>
        /// <returns>
        /// An <see cref="System.Collections.Generic.IEnumerable{LinkSource}"/>
        /// that contains valid link sources from the original collection
        /// if the collection is not null; otherwise null.
        /// If the original collection contains no condition,then the return value
        /// is an empty collection.
        /// </returns>
        public static IEnumerable<LinkSource> ValidLinkSources(this IEnumerable<LinkSource> linkSources)
        {
            if (linkSources == null)
            {
                return null;
            }

            // The filter is lazy: it is applied each time the result is enumerated, so later
            // changes to the source collection show through.
            return linkSources.Where(ls => ls != null && !string.IsNullOrEmpty(ls.SheetName));
        }

        /// <summary>
        /// Updates the status of all valid link sources in the provided collection.
        /// </summary>
        /// <param name="linkSources">
        /// The collection of condition to update.
        /// </param>
        /// <param name="status">
        /// The new status.
        /// </param>
        public static void UpdateLinkSourceStatus(this IEnumerable<LinkSource> linkSources, LinkSourceStatus status)
        {
            if (linkSources == null)
            {
                return;
            }

            // Entries that are null or have no SheetName are skipped and keep their previous
            // status.
            foreach (LinkSource linkSource in ValidLinkSources(linkSources))
            {
                linkSource.Status = status;
            }
        }

        /// <summary>
        /// Adds a custom property value with the provided key to the workbook. If a custom property
        /// with the provided key name already exists, it's overwritten.
        /// </summary>
        /// <param name="workbook">
        /// The workbook to add the custom property value to.
        /// </param>
        /// <param name="key">
        /// The key to use in referencing the property in the workbook.
        /// </param>
        /// <param name="value">
        /// The value for the custom property with the provided key.
        /// </param>
        /// <returns>
        /// True if the custom property value was successfully added to the provided workbook; otherwise false.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs if parameter <paramref name="workbook"/> is null,
        /// or if parameter <paramref name="key"/> is null,
        /// or if parameter <paramref name="value"/> is null.
        /// </exception>
        /// <exception cref="COMException">
        /// Occurs if the COM library has any internal errors that prevent the execution
        /// of the provided action.
        /// </exception>
        public static bool AddCustomProperty(this Workbook workbook, string key, string value)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The existing property is deleted before the new one is added, so the result holds
            // exactly one property with this key, of string type. If Add then throws, the old
            // value is already gone.
            GetCustomProperty(workbook, key)?.Delete();

            // Add is called with LinkToContent set to false, so the stored string value is kept as
            // given and is not bound to a cell.
            return workbook.CustomDocumentProperties.Add(key, false, MsoDocProperties.msoPropertyTypeString, value) != null;
        }

        /// <summary>
        /// Returns the custom property with the provided key name from the current workbook.
        /// </summary>
        /// <param name="workbook">
        /// The workbook to retrieve the custom property from.
        /// </param>
        /// <param name="key">
        /// The key name of the property to retrieve.
        /// </param>
        /// <returns>
        /// Returns the custom property with the provided key name from the current workbook if such
        /// a property is found; otherwise null.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs if parameter <paramref name="workbook"/> is null,
        /// or if parameter <paramref name="key"/> is null.
        /// </exception>
        /// <exception cref="COMException">
        /// Occurs if the COM library has any internal errors that prevent the execution
        /// of the provided action.
        /// </exception>
        public static DocumentProperty GetCustomProperty(this Workbook workbook, string key)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            try
            {
                foreach (object property in workbook.CustomDocumentProperties)
                {
                    // Entries that are not a DocumentProperty are skipped. Names are compared
                    // case-sensitively, so "Key" and "key" count as different properties.
                    if (property is DocumentProperty documentProperty && documentProperty.Name.Equals(key, StringComparison.Ordinal))
                    {
                        return documentProperty;
                    }
                }

                return null;
            }
            catch (COMException ex) when (ex.ErrorCode == -2147221080)
            {
                // It seems like sometimes (possibly when add-ins are loaded), Excel APIs fail with this error when
                // the property is not found.
                return null;
            }
        }

        /// <summary>
        /// Gets the custom property with the provided key name from the current worksheet.
        /// </summary>
        /// <param name="worksheet">
        /// The worksheet to get the custom properties from.
        /// </param>
        /// <param name="key">
        /// The key name of the property to retrieve.
        /// </param>
        /// <returns>
        /// The custom property with the provided key name from the current worksheet
        /// if such a property is found; otherwise null.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs if parameter <paramref name="worksheet"/> is null,
        /// or if parameter <paramref name="key"/> is null.
        /// </exception>
        /// <exception cref="COMException">
        /// Occurs if the COM library has any internal errors that prevent the execution
        /// of the provided action.
        /// </exception>
        public static CustomProperty GetCustomProperty(this Worksheet worksheet, string key)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            // This overload matches names with ==, which is also ordinal and case-sensitive. An
            // empty key is allowed here, while the _Worksheet overload rejects it.
            return worksheet.CustomProperties.Cast<CustomProperty>().FirstOrDefault(p => p.Name == key);
        }

        /// <summary>
        /// Returns true if there is at least one worksheet in this workbook that contains
        /// a property with the provided key.
        /// </summary>
        /// <param name="workbook">
        /// The workbook to search within.
        /// </param>
        /// <param name="key">
        /// The custom property key string to look for.
        /// </param>
        /// <returns>
        /// True if there is at least one worksheet with the provided key in the custom properties
        /// collection in this workbook; otherwise false.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs if parameter <paramref name="workbook"/> is null.
        /// </exception>
        /// <exception cref="COMException">
        /// Occurs if the COM library has any internal errors that prevent the execution
        /// of the provided action.
        /// </exception>
        public static bool HasWorksheetWithProperty(this Workbook workbook, string key)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }

            // The call resolves to the Worksheet overload, which throws ArgumentNullException when
            // key is null. Chart sheets and other non-worksheet sheets are skipped by OfType.
            return workbook.Sheets.OfType<Worksheet>().Any(ws => ws.GetCustomProperty(key) != null);
        }

        /// <summary>
        /// Gets a Range object that represents a range of cells within a worksheet.
        /// </summary>
        /// <param name="worksheet">
        /// The worksheet object from which to get the Range.
        /// </param>
        /// <param name="rowStart">
        /// The row number of the range to return. The row number is based on an index of 1 (the first row val is 1, the second row is 2, and so on).
        /// The value 0 represents all rows in the worksheet.
        /// </param>
        /// <param name="columnStart">
        /// The column start name of the range to return. The column is based on an index of 1 (the first row val is 1, the second row is 2, and so on).
        /// The value 0 represents all columns in the worksheet.
        /// </param>
        /// <param name="rowEnd">
        /// The end row number of the range to be returned. The row number is based on an index of 1 (the first row val is 1, the second row is 2, and so on).
        /// The value 0 represents all rows in the worksheet.
        /// </param>
        /// <param name="columnEnd">
        /// The end column number of the range to be returned. The column is based on an index of 1 (the first row val is 1, the second row is 2, and so on).
        /// The value 0 represents all columns in the worksheet.
        /// </param>
        /// <returns>
        /// A Range object that represents a range of cells within a worksheet.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when either worksheet is null.
        /// </exception>
        public static Range GetRange(this _Worksheet worksheet, int rowStart, int columnStart, int rowEnd, int columnEnd)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            // Each corner is resolved by the two-argument GetRange and then rejoined through its
            // A1 address. A zero row or column therefore widens that corner to a whole column or
            // row; for example (0, 2, 0, 4) spans columns B through D.
            return worksheet.Range[
                worksheet.GetRange(rowStart, columnStart).Address[
                    Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing],
                worksheet.GetRange(rowEnd, columnEnd).Address[
                    Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing]];
        }

        /// <summary>
        /// Returns a Range object that represents the cell at the provided row and column
        /// coordinates.
        /// </summary>
        /// <param name="worksheet">
        /// The worksheet object from which to get the Range object.
        /// </param>
        /// <param name="row">
        /// The row number of the Range object to be returned. The row number is based on an index of 1 (the first row val is 1, the second row is 2, etc.).
        /// The value 0 represents all rows in the worksheet.
        /// </param>
        /// <param name="column">
        /// The column number of the Range object to be returned. The column is based on an index of 1 (the first row val is 1, the second row is 2, etc.).
        /// The value 0 represents all columns in the worksheet.
        /// </param>
        /// <returns>
        /// A Range object that represents the cell at the row and column specified, or a Range object that represents
        /// the row or column specified.
        /// </returns>
        /// <exception cref="ArgumentNullException">Thrown when worksheet is null.</exception>
        public static Range GetRange(this _Worksheet worksheet, int row, int column)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            // Zero acts as a wildcard: both zero gives every cell of the sheet, and a zero row or
            // a zero column gives that entire column or row.
            if (row == 0 && column == 0)
            {
                return worksheet.Rows;
            }

            if (row == 0)
            {
                return worksheet.Columns[column, Missing.Value];
            }

            if (column == 0)
            {
                return worksheet.Rows[row, Missing.Value];
            }

            return worksheet.Cells[row, column];
        }

        /// <summary>
        /// Gets the custom property with the provided string name on the worksheet.
        /// </summary>
        /// <param name="worksheet">
        /// The worksheet to get the custom property from.
        /// </param>
        /// <param name="customPropertyName">
        /// A custom property name in string type that represents the name of the custom property.
        /// </param>
        /// <returns>
        /// A custom property associated with the provided custom property name
        /// if such a property is found; otherwise null if the property has not previously
        /// been added.
        /// </returns>
        /// <exception cref="ArgumentNullException">Thrown when worksheet is null.</exception>
        /// <exception cref="ArgumentException">Thrown when the custom property name is null or empty.</exception>
        /// <exception cref="COMException">Thrown when the COM library has any internal errors that prevent the execution
        /// of the provided action.</exception>
        public static CustomProperty GetCustomProperty(this _Worksheet worksheet, string customPropertyName)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            // Unlike the Worksheet overload, this one rejects an empty name as well as a null one.
            if (string.IsNullOrEmpty(customPropertyName))
            {
                throw new ArgumentException("The custom property name cannot be null or empty.");
            }

            return worksheet.CustomProperties.Cast<CustomProperty>().FirstOrDefault(prop => prop.Name.Equals(customPropertyName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Sets the name of the custom property and its corresponding value.
        /// </summary>
        /// <param name="worksheet">
        /// The worksheet to add the custom property into.
        /// </param>
        /// <param name="customPropertyName">
        /// A custom property name in string type that represents the name of the custom property.
        /// </param>
        /// <param name="value">
        /// An object that represents the corresponding custom property value.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when worksheet is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Thrown when the custom property name is null or empty.
        /// </exception>
        /// <exception cref="COMException">
        /// Thrown when the COM library has any internal errors that prevent the execution
        /// of the provided action.
        /// </exception>
        /// <exception cref="ArgumentNullException">Thrown when value is null.</exception>
        public static void SetCustomProperty(this _Worksheet worksheet, string customPropertyName, object value)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            if (string.IsNullOrEmpty(customPropertyName))
            {
                throw new ArgumentException("The custom property name cannot be null or empty.");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // An existing property's value is overwritten in place rather than removed and
            // re-added, so its position in CustomProperties stays the same.
            CustomProperty customProperty = worksheet.GetCustomProperty(customPropertyName);
            if (customProperty != null)
            {
                customProperty.Value = value;
                return;
            }

            worksheet.CustomProperties.Add(customPropertyName, value);
        }

        /// <summary>
        /// Returns a range that represents the union of ranges one and two.
        /// </summary>
        /// <param name="worksheet">
        /// The worksheet to union in.
        /// </param>
        /// <param name="one">
        /// A Range object to be joined with range two.
        /// </param>
        /// <param name="two">
        /// A Range object to be joined with range one.
        /// </param>
        /// <returns>
        /// Returns a range (a Range object) that represents the union of ranges one and two.
        /// </returns>
        /// <exception cref="ArgumentNullException">Thrown when worksheet is null.</exception>
        public static Range Union(this _Worksheet worksheet, Range one, Range two)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            Range result = null;
            // Null ranges and ranges whose address is empty are ignored. Application.Union is
            // called only when both ranges are present and non-empty, and null is returned when
            // neither one is.
            if (one == null)
            {
                if (two != null && two.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing].Length > 0)
                {
                    result = two;
                }
            }
            else if (one.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing].Length == 0)
            {
                if (two != null && two.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing].Length > 0)
                {
                    result = two;
                }
            }
            else if (two == null)
            {
                result = one;
            }
            else if (two.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing].Length == 0)
            {
                result = one;
            }
            else
            {
                result = worksheet.Application.Union(one, two);
            }

            return result;
        }

        /// <summary>
        /// Returns a range that represents the union of provided enumerable of ranges.
        /// </summary>
        /// <param name="worksheet">
        /// The worksheet to union in.
        /// </param>
        /// <param name="ranges">
        /// An enumerable of ranges (Range object) to be joined with range one.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when worksheet is null.
        /// </exception>
        public static Range Union(this _Worksheet worksheet, IEnumerable<Range> ranges)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            if (ranges == null)
            {
                return null;
            }

            Range result = null;
            // The result starts as null, so the first usable range is taken as it is. An empty
            // sequence, or one containing only null or empty ranges, yields null.
            foreach (Range range in ranges)
            {
                result = worksheet.Union(range, result);
            }

            return result;
        }

        /// <summary>
        /// Gets the end column index of the range input.
        /// </summary>
        /// <param name="range">
        /// The range to get last column index.
        /// </param>
        /// <returns>
        /// The column index of the last cell of the given range.
        /// </returns>
        /// <exception cref="ArgumentNullException">Thrown when range is null.</exception>
        public static int GetEndColumn(this Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // Cells[Count] is the last cell in range order. For a rectangular A1:C4 (12 cells)
            // that is C4, giving column 3.
            return range.Cells[range.Count, Missing.Value].Column;
        }

        /// <summary>
        /// Gets the start row index of the given range.
        /// </summary>
        /// <param name="range">
        /// The range to get the start row index.
        /// </param>
        /// <returns>
        /// The row index of the first cell of the given range.
        /// </returns>
        /// <exception cref="ArgumentNullException">Thrown when range is null.</exception>
        public static int GetStartRow(this Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            return range.Cells[1, Missing.Value].Row;
        }

        /// <summary>
        /// Gets the last cell at the bottom of a given range by an upward search.
        /// </summary>
        /// <param name="range">
        /// The range to search the bottom cell in.
        /// </param>
        /// <returns>
        /// The range object of the the returned bottom cell.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when range is null.
        /// </exception>
        public static Range GetEndCell(this Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // End(xlUp) moves upward from the range's top-left cell to the edge of the data block,
            // the same as pressing Ctrl+Up in the sheet.
            return range.End[XlDirection.xlUp];
        }

        /// <summary>
        /// Finds specific data within a given range.
        /// </summary>
        /// <param name="range">
        /// The range to search the data in.
        /// </param>
        /// <param name="searchValue">
        /// The value to search for.
        /// </param>
        /// <param name="findLookIn">
        /// Searching in the formula or values in the spreadsheet.
        /// </param>
        /// <param name="resetFind">
        /// If to reset search option after search is taken place.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when range is null.
        /// Thrown when searchValue is null.
        /// </exception>
        public static Range FindData(
            this Range range,
            object searchValue,
            XlFindLookIn findLookIn,
            bool resetFind)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            if (searchValue == null)
            {
                throw new ArgumentNullException("searchValue");
            }

            try
            {
                // Only whole-cell matches are found, searching forward from the range's default
                // start cell. Null is returned when nothing matches.
                return range.Find(
                    searchValue,
                    Missing.Value,
                    findLookIn,
                    XlLookAt.xlWhole,
                    Missing.Value,
                    XlSearchDirection.xlNext,
                    Missing.Value,
                    Missing.Value,
                    Missing.Value);
            }
            finally
            {
                // Find settings such as LookAt persist in the application and affect later
                // searches, including the user's own. This search sets LookAt back to xlPart.
                if (resetFind)
                {
                    range.Find(
                        null,
                        Missing.Value,
                        Missing.Value,
                        XlLookAt.xlPart,
                        Missing.Value,
                        XlSearchDirection.xlNext,
                        Missing.Value,
                        Missing.Value,
                        Missing.Value);
                }
            }
        }

        /// <summary>
        /// Gets the list separator for the provided application.
        /// </summary>
        /// <param name="application">
        /// The application to get the list separator within.
        /// </param>
        /// <returns>
        /// The list separator for the provided application.
        /// </returns>
        /// <exception cref="ArgumentNullException">Thrown when application is null.</exception>
        public static string GetListSeparator(this _Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            // The separator follows the application's regional settings, for example "," or ";",
            // so formulas built from it match the user's locale.
            return application.International[XlApplicationInternational.xlListSeparator];
        }

        /// <summary>
        /// Executes the provided action with ScreenUpdating temporarily disabled.
        /// This method guarantees to set ScreenUpdating to its original state when the method's scope is closed.
        /// </summary>
        /// <param name="application">
        /// The Excel application.
        /// </param>
        /// <param name="action">
        /// The action to execute in provided application with ScreenUpdating disabled.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Occurs if parameter <paramref name="application"/> is null,
        /// or if parameter <paramref name="action"/> is null.
        /// </exception>
        /// <exception cref="COMException">
        /// Occurs if the COM library has any internal errors that prevent the execution
        /// of the provided action.
        /// </exception>
        public static void ExecuteWithoutScreenUpdates(this _Application application, Action action)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // All settings are captured before any of them is changed, so the finally block
            // restores the caller's state even if setting one of them fails partway through.
            bool screenUpdating = application.ScreenUpdating;
            bool enableEvents = application.EnableEvents;
            // ActiveSheet can be null, for example when no workbook is open, so DisplayPageBreaks
            // is read and written only when a sheet was active at the start.
            bool hasActiveSheet = application.ActiveSheet != null;
            bool displayPageBreaks = hasActiveSheet && application.ActiveSheet.DisplayPageBreaks;
            XlCalculation calculate = application.Calculation;

            try
            {
                application.ScreenUpdating = false;
                application.EnableEvents = false;
                if (hasActiveSheet)
                {
                    application.ActiveSheet.DisplayPageBreaks = false;
                }

                ExcelCalculationUtility.SetCalculation(application, XlCalculation.xlCalculationManual);

                action.Invoke();
            }
            finally
            {
                // The settings are restored in the order they were changed. DisplayPageBreaks is
                // written back to whatever sheet is active now, which can differ from the one read
                // earlier if the action switched sheets.
                application.ScreenUpdating = screenUpdating;
                application.EnableEvents = enableEvents;
                if (hasActiveSheet)
                {
                    application.ActiveSheet.DisplayPageBreaks = displayPageBreaks;
                }

                ExcelCalculationUtility.SetCalculation(application, calculate);
            }
        }

        /// <summary>
        /// Executes the provided action with ScreenUpdating temporarily disabled.
        /// If the application object model is busy or in edit mode, it will
        /// periodically try to update Excel object model, until it reaches the specified time out period.
        /// </summary>
        /// <param name="application">
        /// The Excel application.
        /// </param>
        /// <param name="action">
        /// The action to execute in provided application with ScreenUpdating disabled.
        /// </param>
        /// <param name="timeout">
        /// The time when the method will throw a TimeoutException if execution has not been successful until the period of time is reached.
        /// </param>
        /// <param name="progressProvider">
        /// Interface used to provide progress status message.
        /// </param>
        /// <param name="currentMessage">
        /// The message to display whenever first attempt to update the excel object model fails.
        /// </param>
        /// <param name="waitMessage">
        /// The message to display whenever we can't update the Excel object model.
        /// </param>
        /// <param name="cancellationToken">
        /// Token that may cancel the execution of the action.
        /// </param>
        /// <exception cref="TimeoutException">
        /// Excel application object model could not be updated during the specified time out period.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Occurs if parameter <paramref name="application"/> is null,
        /// or if parameter <paramref name="action"/> is null.
        /// </exception>
        /// <exception cref="COMException">
        /// Occurs if the COM library has any internal errors that prevent the execution
        /// of the provided action.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// Occurs if the the operation is canceled by the provided cancellationToken.
        /// </exception>
        public static async Task TryExecuteWithoutScreenUpdates(this _Application application, Action action, TimeSpan timeout, IProgress<ProgressStatus> progressProvider, string currentMessage, string waitMessage, CancellationToken cancellationToken)
        {
            await TryExecuteWithoutScreenUpdatesAsync(
                              application,
                              () =>
                              {
                                  action();
                                  return Task.CompletedTask;
                              },
                              timeout,
                              progressProvider,
                              currentMessage,
                              waitMessage,
                              cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Executes the provided action with ScreenUpdating temporarily disabled.
        /// If the application object model is busy or in edit mode, it will
        /// periodically try to update Excel object model, until it reaches the specified time out period.
        /// </summary>
        /// <param name="application">
        /// The Excel application.
        /// </param>
        /// <param name="action">
        /// The action to execute in provided application with ScreenUpdating disabled.
        /// </param>
        /// <param name="timeout">
        /// The time when the method will throw a TimeoutException if execution has not been successful until the period of time is reached.
        /// </param>
        /// <param name="progressProvider">
        /// Interface used to provide progress status message.
        /// </param>
        /// <param name="currentMessage">
        /// The message to display whenever first attempt to update the excel object model fails.
        /// </param>
        /// <param name="waitMessage">
        /// The message to display whenever we can't update the Excel object model.
        /// </param>
        /// <param name="cancellationToken">
        /// Token that may cancel the execution of the action.
        /// </param>
        /// <returns>
        /// A Task object that represents an asynchronous method running.
        /// </returns>
        /// <exception cref="TimeoutException">
        /// Excel application object model could not be updated during the specified time out period.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Occurs if parameter <paramref name="application"/> is null,
        /// or if parameter <paramref name="action"/> is null.
        /// </exception>
        /// <exception cref="COMException">
        /// Occurs if the COM library has any internal errors that prevent the execution
        /// of the provided action.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// Occurs if the the operation is canceled by the provided cancellationToken.
        /// </exception>
        public static async Task TryExecuteWithoutScreenUpdatesAsync(
            this _Application application,
            Func<Task> action,
            TimeSpan timeout,
            IProgress<ProgressStatus> progressProvider,
            string currentMessage,
            string waitMessage,
            CancellationToken cancellationToken)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // These locals are written inside the first retry and read inside the second. If the
            // first retry never succeeds, its exception stops this method before the defaults here
            // could be restored.
            bool screenUpdating = false;
            bool enableEvents = false;
            bool hasActiveSheet = false;
            bool displayPageBreaks = false;
            XlCalculation calculate = default;

            await application.TryExecute(
                () =>
                {
                    screenUpdating = application.ScreenUpdating;
                    enableEvents = application.EnableEvents;
                    hasActiveSheet = application.ActiveSheet != null;
                    displayPageBreaks = hasActiveSheet && application.ActiveSheet.DisplayPageBreaks;
                    calculate = application.Calculation;
                },
                timeout,
                progressProvider,
                currentMessage,
                waitMessage,
                cancellationToken).ConfigureAwait(false);

            // The first retry only captures the settings and the second retry changes them, so
            // every value restored in the finally block is the one read before anything was
            // altered. If the first retry times out or is cancelled, nothing has been changed yet.
            await application.TryExecuteAsync(
                async () =>
                {
                    // A retry attempt that runs this try block always reaches the finally block,
                    // so the settings are restored even when the action throws. An attempt that
                    // stops at the Ready or edit-mode check returns before this block, so nothing
                    // is changed on that attempt.
                    try
                    {
                        application.ScreenUpdating = false;
                        application.EnableEvents = false;
                        if (hasActiveSheet)
                        {
                            application.ActiveSheet.DisplayPageBreaks = false;
                        }

                        ExcelCalculationUtility.SetCalculation(application, XlCalculation.xlCalculationManual);

                        // The finally block runs only after the action's task completes, so screen
                        // updating, events and calculation stay paused for the whole asynchronous
                        // action, not only until its first await.
                        await action().ConfigureAwait(false);
                    }
                    finally
                    {
                        application.ScreenUpdating = screenUpdating;
                        application.EnableEvents = enableEvents;
                        if (hasActiveSheet)
                        {
                            application.ActiveSheet.DisplayPageBreaks = displayPageBreaks;
                        }

                        ExcelCalculationUtility.SetCalculation(application, calculate);
                    }
                },
                timeout,
                progressProvider,
                currentMessage,
                waitMessage,
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Executes the provided action with ScreenUpdating temporarily disabled.
        /// This method doesn't guarantee to set ScreenUpdating to its original state
        /// on the target Excel object if it couldn't access the object model.
        /// </summary>
        /// <param name="application">
        /// The Excel application.
        /// </param>
        /// <param name="action">
        /// The action to execute in provided application with ScreenUpdating disabled.
        /// </param>
        /// <param name="timeout">
        /// The time when the method will throw a TimeoutException if execution has not been successful until the period of time is reached.
        /// </param>
        /// <param name="progressProvider">
        /// Interface used to provide progress status message.
        /// </param>
        /// <param name="currentMessage">
        /// The message to display whenever first attempt to update the excel object model fails.
        /// </param>
        /// <param name="waitMessage">
        /// The message to display whenever we can't update the Excel object model.
        /// </param>
        /// <param name="cancellationToken">
        /// Token that may cancel the execution of the action.
        /// </param>
        /// <exception cref="TimeoutException">
        /// Excel application object model could not be updated during the specified time out period.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Occurs if parameter <paramref name="application"/> is null,
        /// or if parameter <paramref name="action"/> is null.
        /// </exception>
        /// <exception cref="COMException">
        /// Occurs if the COM library has any internal errors that prevent the execution
        /// of the provided action.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// Occurs if the the operation is canceled by the provided cancellationToken.
        /// </exception>
        public static async Task TryExecuteAsync(this _Application application, Func<Task> action, TimeSpan timeout, IProgress<ProgressStatus> progressProvider, string currentMessage, string waitMessage, CancellationToken cancellationToken)
        {
            Throw.IfNull(application, "application");
            Throw.IfNull(action, "action");

            // Each attempt returns false while the application is busy. The utility waits 200 ms
            // between attempts until the timeout passes or the token is cancelled.
            await SpreadsheetUtility.TryExecute(
                                       () => application.TryExecuteAsync(action),
                                       WaitTimeBetweenAttemptsToUpdateExcelInMilliseconds,
                                       timeout,
                                       progressProvider,
                                       currentMessage,
                                       waitMessage,
                                       cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Tries to execute the provided action with ScreenUpdating temporarily disabled.
        /// If the application object model is busy or in edit mode, it will
        /// periodically try to update Excel object model, until it reaches the specified time out period.
        /// </summary>
        /// <param name="application">
        /// The Excel application.
        /// </param>
        /// <param name="action">
        /// The action to execute in provided application with ScreenUpdating disabled.
        /// </param>
        /// <param name="timeout">
        /// The time when the method will throw a TimeoutException if execution has not been successful until the period of time is reached.
        /// </param>
        /// <param name="progressProvider">
        /// Interface used to provide progress status message.
        /// </param>
        /// <param name="currentMessage">
        /// The message to display whenever first attempt to update the excel object model fails.
        /// </param>
        /// <param name="waitMessage">
        /// The message to display whenever we can't update the Excel object model.
        /// </param>
        /// <param name="cancellationToken">
        /// Token that may cancel the execution of the action.
        /// </param>
        /// <exception cref="TimeoutException">
        /// Excel application object model could not be updated during the specified time out period.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Occurs if parameter <paramref name="application"/> is null,
        /// or if parameter <paramref name="action"/> is null.
        /// </exception>
        /// <exception cref="COMException">
        /// Occurs if the COM library has any internal errors that prevent the execution
        /// of the provided action.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// Occurs if the the operation is canceled by the provided cancellationToken.
        /// </exception>
        public static async Task TryExecute(this _Application application, Action action, TimeSpan timeout, IProgress<ProgressStatus> progressProvider, string currentMessage, string waitMessage, CancellationToken cancellationToken)
        {
            Throw.IfNull(application, "application");
            Throw.IfNull(action, "action");

            await SpreadsheetUtility.TryExecute(
                                       () => application.TryExecute(action),
                                       WaitTimeBetweenAttemptsToUpdateExcelInMilliseconds,
                                       timeout,
                                       progressProvider,
                                       currentMessage,
                                       waitMessage,
                                       cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Tries to execute the provided action accessing an Excel application object.
        /// </summary>
        /// <param name="application">
        /// The application that will provide access to the provided Excel object.
        /// </param>
        /// <param name="action">
        /// The action to execute.
        /// </param>
        /// <returns>
        /// True if the action was executed successfully or if return Task status is RanToCompletion.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs if parameter <paramref name="application"/> is null,
        /// or if parameter <paramref name="action"/> is null.
        /// </exception>
        /// <exception cref="COMException">
        /// Occurs if the COM library has any internal errors that prevent the execution
        /// of the provided action.
        /// </exception>
        public static bool TryExecute(this _Application application, Action action)
        {
            // The action is wrapped in an already-completed task, so this blocks only for the
            // readiness checks and the action itself. It returns false, without throwing, for the
            // busy error codes listed below.
            return application.TryExecuteAsync(
                                  () =>
                                  {
                                      action();
                                      return Task.CompletedTask;
                                  }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Tries to execute the provided action accessing an Excel application object.
        /// </summary>
        /// <param name="application">
        /// The application that will provide access to the provided Excel object.
        /// </param>
        /// <param name="action">
        /// The action to execute.
        /// </param>
        /// <returns>
        /// True if the action was executed successfully or if return Task status is RanToCompletion.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs if parameter <paramref name="application"/> is null,
        /// or if parameter <paramref name="action"/> is null.
        /// </exception>
        /// <exception cref="COMException">
        /// Occurs if the COM library has any internal errors that prevent the execution
        /// of the provided action.
        /// </exception>
        public static async Task<bool> TryExecuteAsync(this _Application application, Func<Task> action)
        {
            Throw.IfNull(application, "application");
            Throw.IfNull(action, "action");

            bool success = false;
            try
            {
                // While Ready is false or a cell is being edited, this returns false without
                // running the action. The caller's retry loop treats false as "try again later",
                // not as a failure.
                if (!application.Ready)
                {
                    Logger.WriteVerbose("Excel application is busy. Its object model can't be updated.");
                    return false;
                }

                if (application.IsInEditMode())
                {
                    Logger.WriteVerbose("Excel application is currently in edit mode. Its object model can't be updated.");
                    return false;
                }

                // The flag is set only after the action's task has finished. An exception other
                // than the codes caught below therefore propagates to the caller instead of
                // producing false.
                await action().ConfigureAwait(false);
                success = true;
            }
            catch (COMException ex) when (ex.ErrorCode == unchecked((int)0x800AC472) ||
                                          ex.ErrorCode == unchecked((int)0x8001010A) ||
                                          ex.ErrorCode == unchecked((int)0x800A03EC))
            {
                // This could occur in cases where Excel is busy - inspired from here: http://social.msdn.microsoft.com/forums/en-US/exceladdins/thread/2764a6b0-a478-47f6-aea5-5af6f05e2957
                // Or if Excel is between sheets or has uninitialized data
                Logger.WriteVerbose("Excel application is busy. Its object model couldn't be updated." + ex.ToString());
                return false;
            }
            catch (AggregateException ex) when (ex.Flatten().InnerExceptions.Any(
                                                    innerException => innerException is COMException comException
                                                                      && (comException.ErrorCode == unchecked((int)0x800AC472) ||
                                                                          comException.ErrorCode == unchecked((int)0x8001010A) ||
                                                                          comException.ErrorCode == unchecked((int)0x800A03EC))))
            {
                // This could occur in cases where Excel is busy - inspired from here: http://social.msdn.microsoft.com/forums/en-US/exceladdins/thread/2764a6b0-a478-47f6-aea5-5af6f05e2957
                // Or if Excel is between sheets or has uninitialized data
                Logger.WriteVerbose("Excel application is busy. Its object model couldn't be updated." + ex.ToString());
                return false;
            }

            return success;
        }

        /// <summary>
        /// Determines if the provided application is currently in edit mode.
        /// </summary>
        /// <param name="application">
        /// The application to evaluate if it's in edit mode.
        /// </param>
        /// <returns>
        /// True if the provided application is currently in edit mode;
        /// otherwise false.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs if parameter <paramref name="application"/> is null.
        /// </exception>
        public static bool IsInEditMode(this _Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            // when in edit mode, the SelectLock(Un) (Exc)Lock(Cells) buttons are disabled
            // hence this code determines if we are really in edit mode using the "Worksheet Menu Bar" command bar
            // (Lock cells (18) in (1) == Worksheet Menu Bar commandbar (see cmd in http://support.microsoft.com/kb/281421))
            CommandBarControl lockCells = application.CommandBars["Worksheet Menu Bar"].FindControl(1, 18, Missing.Value, Missing.Value, true);
            // If the control is not found, edit mode is reported as false, so the action is
            // attempted and relies on the COM error filters above to detect a busy application.
            if (lockCells == null)
            {
                return false;
            }

            return !lockCells.Enabled;
        }

        /// <summary>
        /// Find a workbook by its full name in the passed in Excel application.
        /// </summary>
        /// <param name="application">
        /// The Excel application to search workbook within.
        /// </param>
        /// <param name="fullName">
        /// The full name of the workbook to find.
        /// </param>
        /// <returns>
        /// The workbook object if found in the provided Excel application; otherwise null.
        /// </returns>
        /// <exception cref="ArgumentNullException">Thrown when application is null.</exception>
        public static Workbook GetWorkbook(this _Application application, string fullName)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            // Names are compared case-insensitively, as file paths are on Windows. SingleOrDefault
            // throws InvalidOperationException if two open workbooks match, and a null fullName
            // matches nothing.
            return application.Workbooks.Cast<Workbook>().SingleOrDefault(w => w.FullName.Equals(fullName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
