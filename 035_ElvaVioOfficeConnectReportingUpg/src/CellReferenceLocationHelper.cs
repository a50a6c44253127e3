namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    using System;
    using Locations;
    using Locations.Spreadsheet;

    /// <summary>
    /// Helper methods for creating <c>CellReferenceLocationInfo</c>.
    /// </summary>
    public static class CellReferenceLocationHelper
    {
        /// <summary>
        /// Get the <c>CellReferenceLocationInfo</c> corresponding to a location and sheet.
        /// </summary>
        /// <param name="locationInfo">The location for which we are creating a <c>CellReferenceLocationInfo</c>.</param>
        /// <param name="sheetKey">The sheet key on which the location is.</param>
        /// <param name="bookName">The full name of the book that contains the sheet.</param>
        /// <returns>The corresponding <c>CellReferenceLocationInfo</c>.</returns>
        public static CellReferenceLocationInfo GetCellReferenceLocationInfo(ILocationInfo locationInfo, Guid sheetKey, string bookName)
        {
            // A book name is required because the target location is qualified by the workbook; a
            // null or empty name is rejected before any location is built.
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            // Only the address is carried over from the source location; the sheet is identified
            // by key, so the reference follows the sheet rather than its name.
            var sheetInfo = new SheetInfo(sheetKey);
            var targetLocationInfo = LocationHelper.GetTargetLocationInfo(bookName, sheetInfo, LocationHelper.GetCellAddress(locationInfo));
            // The returned info wraps the target location, so it depends only on the book, sheet
            // key and cell address, not on any area of the source location.
            return new CellReferenceLocationInfo(targetLocationInfo);
        }
    }
}
