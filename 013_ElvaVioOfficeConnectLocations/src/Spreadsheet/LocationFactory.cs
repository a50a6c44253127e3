using System;

namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// Creates the empty location of each kind of spreadsheet location info.
    /// </summary>
    public static class LocationFactory
    {
        /// <summary>
        /// Returns a new location of the kind the identity names; its info is set by Update.
        /// </summary>
        public static Location Create(LocationInfoIdentity identity)
        {
            if (identity == LocationInfo.CellReferenceLocationInfoIdentity)
            {
                return new CellReferenceLocation();
            }

            if (identity == LocationInfo.CellLocationInfoIdentity
                || identity == LocationInfo.RowLocationInfoIdentity
                || identity == LocationInfo.ColumnLocationInfoIdentity)
            {
                return new CellLocation();
            }

            if (identity == LocationInfo.SheetLocationInfoIdentity)
            {
                return new SheetLocation();
            }

            if (identity == LocationInfo.BookLocationInfoIdentity)
            {
                return new BookLocation();
            }

            throw new ArgumentException("Unsupported location identity.", nameof(identity));
        }

        /// <summary>
        /// Returns a new location of the info's kind that holds the info.
        /// </summary>
        public static Location Create(ILocationInfo locationInfo)
        {
            if (locationInfo == null)
            {
                throw new ArgumentNullException(nameof(locationInfo));
            }

            var location = Create(locationInfo.Identity);
            location.Update(locationInfo);
            return location;
        }
    }
}
