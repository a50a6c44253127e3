/*
 * Turns spreadsheet locations into a refresh scope. The scope is limited to rows or columns when
 * all non-empty sheet keys name one sheet; otherwise it covers the distinct sheets.
 */
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Locations.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Helpers for constructing <see cref="ReportScope"/> instances
    /// </summary>
    internal static class RefreshReportScopeBuilder
    {
        /// <summary>
        /// Create a report scope used to refresh reports given an in-context list of locations.
        /// </summary>
        public static ReportScope CreateReportScope(IEnumerable<ILocationInfo> locations)
        {
            // Sets remove duplicates, so several cells on the same sheet or row count once.
            var sheets = new HashSet<System.Guid>();
            var rows = new HashSet<int>();
            var columns = new HashSet<int>();

            foreach (var location in locations)
            {
                var sheetInfo = LocationHelper.GetSheetInfo(location);
                // Locations with an empty sheet key add no sheet, but their row or column is still
                // recorded.
                if (!sheetInfo.SheetKey.IsEmpty())
                {
                    sheets.Add(sheetInfo.SheetKey);
                }

                var cellAddress = LocationHelper.GetCellAddress(location);
                if (cellAddress.IsRow)
                {
                    rows.Add(cellAddress.Row);
                }
                else if (cellAddress.IsColumn)
                {
                    columns.Add(cellAddress.Column);
                }
            }

            // Rows win over columns: with one sheet, any row makes a row scope and columns are
            // ignored. Example: rows 3 and 5 on sheet S give a scope on S with rows {3, 5} and
            // true; only columns give false.
            if (sheets.Count == 1)
            {
                if (rows.Count > 0)
                {
                    return new ReportScope(sheets.Single(), rows, true);
                }
                if (columns.Count > 0)
                {
                    return new ReportScope(sheets.Single(), columns, false);
                }
            }

            // Reached with several sheets, with none, or with one sheet but no row or column; any
            // row and column data is then dropped.
            return new ReportScope(sheets);
        }

        /// <summary>
        /// Create a report scope used to refresh reports given an in-context list of locations.
        /// </summary>
        public static ReportScope CreateReportScope(IEnumerable<Location> locations)
        {
            // Unwraps each Location to its LocationInfo and reuses the overload above.
            return CreateReportScope(locations.Select(location => location.LocationInfo));
        }
    }
}
