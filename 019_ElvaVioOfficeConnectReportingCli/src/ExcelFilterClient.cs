namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.Vsto
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using Range = Microsoft.Office.Interop.Excel.Range;
    using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
    using Filter = Microsoft.Office.Interop.Excel.Filter;
    using XlAutoFilterOperator = Microsoft.Office.Interop.Excel.XlAutoFilterOperator;
    using _Worksheet = Microsoft.Office.Interop.Excel._Worksheet;

    /// <summary>
    /// Common class for handling with filters in Excel sheet.
    /// </summary>
    internal class ExcelFilterClient : IFilterClient
    {
        private readonly _Worksheet sheet;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="worksheet">Target worksheet.</param>
        public ExcelFilterClient(_Worksheet worksheet)
        {
            this.sheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
        }

        /// <summary>
        /// Make sure to remove and restore all existing filters for the given worksheet and run the given code.
        /// </summary>
        /// <param name="action">Code to execute.</param>
        /// <returns>Task that completes when the action has finished and the filters are restored.</returns>
        public async Task ExecuteWithoutFiltersAsync(Func<Task> action)
        {
            // there's no equivalent async method in excel's AutoFilter api, so the filters are
            // lifted and restored here around the awaited action
            var filters = this.sheet.AutoFilter?.Filters?.OfType<Filter>();
            if (!IsAutoFilterEnabled(filters))
            {
                await action.Invoke();
                return;
            }

            var existingFilterData = new List<FilterData>(GetFilters(filters));
            this.sheet.AutoFilter.ShowAllData();
            try
            {
                await action.Invoke();
            }
            finally
            {
                RestoreFilters(existingFilterData);
            }
        }

        /// <summary>
        /// Make sure to remove and restore all existing filters for the given worksheet and run the given code.
        /// </summary>
        /// <param name="action">Code to execute.</param>
        /// <returns>Task to wait for execution. Because it is synchronous, you can ignore it.</returns>
        public Task ExecuteWithoutFiltersAsync(Action action)
        {
            this.ExecuteWithoutFilters(action, this.sheet.AutoFilter?.Filters?.OfType<Filter>());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Make sure to remove and restore all existing filters for the given worksheet and run the given code.
        /// </summary>
        /// <param name="action">Code to execute.</param>
        /// <param name="filters">Filters to handle.</param>
        internal void ExecuteWithoutFilters(Action action, IEnumerable<Filter> filters)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // When no filter is on, the action runs directly and ShowAllData is never called, so a
            // sheet without an autofilter is left untouched.
            if (!IsAutoFilterEnabled(filters))
            {
                action.Invoke();
                return;
            }

            // The list is built before ShowAllData so the lazy enumeration reads each filter's
            // state while it is still on; reading it afterwards would find every filter cleared.
            var existingFilterData = new List<FilterData>(GetFilters(filters));

            // showing all data will also show hidden rows due to autofilter (if any)
            this.sheet.AutoFilter.ShowAllData();

            try
            {
                action.Invoke();
            }
            finally
            {
                // Restoring in finally puts the filters back even when the action throws, so a
                // failed write never leaves the sheet unfiltered.
                RestoreFilters(existingFilterData);
            }
        }

        public Task<bool> IsAutoFilterEnabledAsync()
        {
            var enabled = IsAutoFilterEnabled(this.sheet.AutoFilter?.Filters?.OfType<Filter>());
            return Task.FromResult(enabled);
        }

        public bool IsAutoFilterEnabled()
        {
            return IsAutoFilterEnabled(this.sheet.AutoFilter?.Filters?.OfType<Filter>());
        }

        /// <summary>
        /// A null sequence, meaning no autofilter on the sheet, counts as not enabled, as does an
        /// autofilter whose filters are all off.
        /// </summary>
        private static bool IsAutoFilterEnabled(IEnumerable<Filter> filters)
        {
            // Filters always exist when excel sheet has autofilter.
            // We need to check each individually. They can have two states: [On/Off.]
            return filters?.Any(f => f.On) == true;
        }

        private static IEnumerable<FilterData> GetFilters(IEnumerable<Filter> filters)
        {
            // Filters come back in column order from the autofilter range, so a 1-based counter
            // gives the field number that Range.AutoFilter expects; with the third filter on, the
            // field number is 3.
            var columnIndex = 1;
            foreach (var filter in filters)
            {
                // Filters that are off have the On property set to false.
                if (filter.On)
                {
                    yield return new FilterData(filter, columnIndex);
                }

                // The counter moves past filters that are off as well, so later field numbers stay
                // in step with their columns.
                ++columnIndex;
            }
        }

        private void RestoreFilters(IEnumerable<FilterData> existingFilterData)
        {
            
            // filter on whole table range
            Range tableFilterRange = this.sheet.AutoFilter.Range;

            // restore original filters - only those affected by ShowAllDate
            foreach (var filterData in existingFilterData)
            {
                // Filters whose criteria could not be read are skipped, so that column stays
                // unfiltered after the write.
                if (filterData.CanRestore)
                {
                    bool isNonEnumerableFilter = 
                        (filterData.Operator == XlAutoFilterOperator.xlAnd || filterData.Operator == XlAutoFilterOperator.xlOr);
                    if (isNonEnumerableFilter)
                    {
                        // Only xlAnd and xlOr filters pass Criteria2, because only those were
                        // captured with a second criterion.
                        tableFilterRange.AutoFilter(filterData.ColumnIndex, filterData.Criteria1, filterData.Operator, filterData.Criteria2);
                    }
                    else if (CanUseOperator(filterData.Operator) == true)
                    {
                        // shall we use Criteria2?
                        if (filterData.Operator != XlAutoFilterOperator.xlFilterCellColor &&
                            filterData.Operator != XlAutoFilterOperator.xlFilterFontColor &&
                            filterData.Operator != XlAutoFilterOperator.xlFilterAutomaticFontColor)
                        {
                            // Colour-based operators are not reapplied, so cell-colour and
                            // font-colour filters are dropped after the write.
                            tableFilterRange.AutoFilter(filterData.ColumnIndex, filterData.Criteria1, filterData.Operator);
                        }
                    }
                    else
                    {
                        // if we don't have any operator to use, we fall back to xlAnd
                        tableFilterRange.AutoFilter(filterData.ColumnIndex, filterData.Criteria1, XlAutoFilterOperator.xlAnd);
                    }
                }
            }
        }

        #region Test

        private static bool CanUseOperator(XlAutoFilterOperator filterOperator)
        {
            switch (filterOperator)
            {
                // Operator 0 and the top and bottom ten operators return false here, so those
                // filters are reapplied with xlAnd and Criteria1 only.
                case 0:
                case XlAutoFilterOperator.xlBottom10Items:
                case XlAutoFilterOperator.xlBottom10Percent:
                case XlAutoFilterOperator.xlTop10Items:
                case XlAutoFilterOperator.xlTop10Percent:
                    break;

                default:
                    return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// This is a snapshot of one filter taken before ShowAllData, holding only what
        /// RestoreFilters needs to reapply it.
        /// </summary>
        private struct FilterData
        {
            public int ColumnIndex { get; }

            public object Criteria1 { get; }

            public XlAutoFilterOperator Operator { get; }

            public object Criteria2 { get; }

            public bool CanRestore { get; }

            public FilterData(Filter filter, int columnIndex)
            {
                bool isNonEnumerableFilter =
                    (filter.Operator == XlAutoFilterOperator.xlAnd || filter.Operator == XlAutoFilterOperator.xlOr);

                this.ColumnIndex = columnIndex;
                this.Operator = filter.Operator;
                this.Criteria1 = null;
                this.Criteria2 = null;

                // Criteria1 is read first, so if it throws, Criteria2 is never read and both stay
                // null.
                try
                {
                    this.Criteria1 = filter.Criteria1;
                    this.Criteria2 = isNonEnumerableFilter ? filter.Criteria2 : null;
                    this.CanRestore = true;
                }
                catch (System.Runtime.InteropServices.COMException ex) when (ex.HResult == -2146827284)
                {
                    // The filter's Criteria property cannot be read for certain column filter types. 
                    // This may be a date filter, as described here:
                    // https://learn.microsoft.com/en-us/troubleshoot/microsoft-365-apps/office/excel-error-when-loading-addins-that-restore-autofilter
                    this.CanRestore = false;
                    // A failed read is logged and swallowed so that one unreadable column does not
                    // stop the other filters from being saved.
                    Logger.LogException(ex, "Failed to read filter's criteria. This might be a date filter.");
                }
            }
        }
    }
}
