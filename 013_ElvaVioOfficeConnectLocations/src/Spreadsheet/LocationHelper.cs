using System;
using System.Threading.Tasks;
using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// Reads addresses and sheets from spreadsheet locations, and builds the location infos that
    /// the location managers take.
    /// </summary>
    public static class LocationHelper
    {
        /// <summary>
        /// Returns the address of the cell, row or column of the location, or CellAddress.Empty.
        /// </summary>
        public static CellAddress GetCellAddress(this Location location)
        {
            return GetCellAddress(location?.LocationInfo);
        }

        /// <summary>
        /// Returns the address of the cell, row or column the info points at; a row has column 0
        /// and a column row 0. Infos that point at no cell give CellAddress.Empty.
        /// </summary>
        public static CellAddress GetCellAddress(this ILocationInfo locationInfo)
        {
            switch (locationInfo)
            {
                case CellLocationInfo cellLocationInfo:
                    return cellLocationInfo.CellAddress;
                case CellReferenceLocationInfo cellReferenceLocationInfo:
                    return cellReferenceLocationInfo.CellLocationInfo.CellAddress;
                default:
                    return CellAddress.Empty;
            }
        }

        /// <summary>
        /// Returns the sheet of the location; a location that is null or on no sheet gives an
        /// empty sheet info.
        /// </summary>
        public static SheetInfo GetSheetInfo(this Location location)
        {
            return GetSheetInfo(location?.LocationInfo);
        }

        /// <summary>
        /// Returns the sheet the info is on; an info that is null or on no sheet gives an empty
        /// sheet info.
        /// </summary>
        public static SheetInfo GetSheetInfo(this ILocationInfo locationInfo)
        {
            switch (locationInfo)
            {
                case CellLocationInfo cellLocationInfo:
                    return cellLocationInfo.SheetLocationInfo.SheetInfo;
                case CellReferenceLocationInfo cellReferenceLocationInfo:
                    return cellReferenceLocationInfo.CellLocationInfo.SheetLocationInfo.SheetInfo;
                case SheetLocationInfo sheetLocationInfo:
                    return sheetLocationInfo.SheetInfo;
                default:
                    return new SheetInfo(Guid.Empty);
            }
        }

        public static LocationInfoIdentity GetTargetLocationInfoIdentity(this Location location)
        {
            return GetTargetLocationInfoIdentity(location?.LocationInfo);
        }

        /// <summary>
        /// Returns the identity of the place the info points at: the cell, row or column of a
        /// cell reference, else the info's own.
        /// </summary>
        public static LocationInfoIdentity GetTargetLocationInfoIdentity(this ILocationInfo locationInfo)
        {
            return locationInfo?.TargetIdentity;
        }

        /// <summary>
        /// Returns the kind of place the info points at: Cell, Row, Column, Sheet or Book.
        /// </summary>
        public static LocationType GetCellType(this ILocationInfo locationInfo)
        {
            return (GetTargetLocationInfoIdentity(locationInfo) as SpreadsheetLocationInfoIdentity)?.LocationType ?? LocationType.Unknown;
        }

        public static bool IsRowOrColumn(ILocationInfo locationInfo)
        {
            var cellType = GetCellType(locationInfo);
            return cellType == LocationType.Row || cellType == LocationType.Column;
        }

        public static bool IsRowColumnOrCell(ILocationInfo locationInfo)
        {
            return IsRowOrColumn(locationInfo) || GetCellType(locationInfo) == LocationType.Cell;
        }

        /// <summary>
        /// Returns the info of the row, column or cell at the address: a row when the column is
        /// 0, a column when the row is 0, else a cell.
        /// </summary>
        public static CellLocationInfo GetTargetLocationInfo(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
        {
            return GetTargetLocationInfo(bookName, sheetInfo, cellAddress, LocationInfo.DefaultLocationCategory);
        }

        public static LocationInfo GetLocationInfo(string bookName, Guid sheetKey, CellAddress cellAddress)
        {
            return GetLocationInfo(bookName, new SheetInfo(sheetKey), cellAddress);
        }

        public static LocationInfo GetLocationInfo(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
        {
            return GetLocationInfo(bookName, sheetInfo, cellAddress, LocationInfo.DefaultLocationCategory);
        }

        /// <summary>
        /// Returns a cell reference, not stored yet, to the row, column or cell at the address.
        /// </summary>
        public static LocationInfo GetLocationInfo(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory locationCategory)
        {
            return new CellReferenceLocationInfo(GetTargetLocationInfo(bookName, sheetInfo, cellAddress, locationCategory));
        }

        /// <summary>
        /// Returns an info of the kind the identity names at the address: a cell reference, not
        /// stored yet, for the cell reference identity, else the row, column or cell itself.
        /// </summary>
        public static LocationInfo GetLocationInfo(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationInfoIdentity identity)
        {
            var targetLocationInfo = GetTargetLocationInfo(bookName, sheetInfo, cellAddress, LocationInfo.DefaultLocationCategory);
            return identity == LocationInfo.CellReferenceLocationInfoIdentity
                ? new CellReferenceLocationInfo(targetLocationInfo)
                : (LocationInfo)targetLocationInfo;
        }

        public static LocationInfo GetLocationInfo(string bookName, Guid sheetKey, ILocationInfo locationInfo)
        {
            return GetLocationInfo(bookName, new SheetInfo(sheetKey), locationInfo);
        }

        /// <summary>
        /// Returns the info as a cell reference in the given book and sheet. A stored reference
        /// keeps its key, so the manager finds it wherever its cell has moved; the category is
        /// kept too.
        /// </summary>
        public static LocationInfo GetLocationInfo(string bookName, SheetInfo sheetInfo, ILocationInfo locationInfo)
        {
            if (locationInfo == null)
            {
                throw new ArgumentNullException(nameof(locationInfo));
            }

            var targetLocationInfo = GetTargetLocationInfo(bookName, sheetInfo, GetCellAddress(locationInfo), locationInfo.Category);
            return locationInfo is CellReferenceLocationInfo cellReferenceLocationInfo
                ? new CellReferenceLocationInfo(cellReferenceLocationInfo.Key, targetLocationInfo)
                : new CellReferenceLocationInfo(targetLocationInfo);
        }

        /// <summary>
        /// Returns the info of the whole row of the cell the info points at.
        /// </summary>
        public static LocationInfo GetRowFromCell(string bookName, SheetInfo sheetInfo, ILocationInfo locationInfo)
        {
            return GetLocationInfo(bookName, sheetInfo, new CellAddress(GetCellAddress(locationInfo).Row, 0));
        }

        /// <summary>
        /// Returns the info of the whole column of the cell the info points at.
        /// </summary>
        public static LocationInfo GetColumnFromCell(string bookName, SheetInfo sheetInfo, ILocationInfo locationInfo)
        {
            return GetLocationInfo(bookName, sheetInfo, new CellAddress(0, GetCellAddress(locationInfo).Column));
        }

        public static Location GetLocation(ILocationManager locationManager, string bookName, Guid sheetKey, CellAddress cellAddress)
        {
            return locationManager.GetLocation(GetLocationInfo(bookName, sheetKey, cellAddress));
        }

        public static Location GetLocation(ILocationManager locationManager, string bookName, Guid sheetKey, int row, int column)
        {
            return GetLocation(locationManager, bookName, sheetKey, new CellAddress(row, column));
        }

        public static Location GetLocation(ILocationManager locationManager, string bookName, Guid sheetKey, ILocationInfo locationInfo)
        {
            return locationManager.GetLocation(GetLocationInfo(bookName, sheetKey, locationInfo));
        }

        public static Task<Location> GetLocationAsync(ILocationManagerAsync locationManager, string bookName, Guid sheetKey, int row, int column)
        {
            return locationManager.GetLocationAsync(GetLocationInfo(bookName, sheetKey, new CellAddress(row, column)));
        }

        public static Task<Location> GetLocationAsync(ILocationManagerAsync locationManager, string bookName, Guid sheetKey, ILocationInfo locationInfo)
        {
            return locationManager.GetLocationAsync(GetLocationInfo(bookName, sheetKey, locationInfo));
        }

        private static CellLocationInfo GetTargetLocationInfo(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory locationCategory)
        {
            if (cellAddress.IsRow)
            {
                return new RowLocationInfo(cellAddress.Row, sheetInfo, bookName, locationCategory);
            }

            if (cellAddress.IsColumn)
            {
                return new ColumnLocationInfo(cellAddress.Column, sheetInfo, bookName, locationCategory);
            }

            return new CellLocationInfo(cellAddress, sheetInfo, bookName, locationCategory);
        }
    }
}
