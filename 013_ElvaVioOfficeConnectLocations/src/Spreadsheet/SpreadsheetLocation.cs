/*
 * Base for spreadsheet locations that fixes how they sort: first by the cell address each points
 * at, then by a rank taken from the kind of location its identity records.
 */
namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    public abstract class SpreadsheetLocation : Location
    {
        public override int SortOrder
        {
            get
            {
                // Locations whose info is not a LocationInfo, or whose identity is not a
                // spreadsheet one, rank last with int.MaxValue.
                var locationInfo = LocationInfo as LocationInfo;
                if (locationInfo == null)
                {
                    return int.MaxValue;
                }

                var identity = locationInfo.Identity as SpreadsheetLocationInfoIdentity;
                if (identity == null)
                {
                    return int.MaxValue;
                }
                
                // Smaller ranks sort first: cell 0, row 1, column 2, sheet 3, book 4. The alias
                // names in LocationType share these values, so EntireRow ranks as a row and None
                // falls through to int.MaxValue.
                switch (identity.LocationType)
                {
                    case LocationType.Cell:
                        return 0;
                    case LocationType.Row:
                        return 1;
                    case LocationType.Column:
                        return 2;
                    case LocationType.Sheet:
                        return 3;
                    case LocationType.Book:
                        return 4;
                    case LocationType.CellReference:
                        // A cell reference takes the rank of the cell it refers to, or
                        // int.MaxValue if this object is not a CellReferenceLocation.
                        return (this as CellReferenceLocation)?.CellLocation.SortOrder ?? int.MaxValue;
                }

                return int.MaxValue;
            }
        }

        public override bool IsTypeCompatible(Location location)
        {
            return location?.LocationInfo.Identity == LocationInfo.Identity;
        }

        /// <summary>
        /// Orders by the address pointed at, as CellAddress orders it; locations at the same
        /// address order by SortOrder.
        /// </summary>
        public override int CompareTo(Location other)
        {
            // A null other counts as smaller, so it sorts before any location.
            if (other is null)
            {
                return 1;
            }

            int result = this.GetCellAddress().CompareTo(other.GetCellAddress());
            return result != 0 ? result : SortOrder.CompareTo(other.SortOrder);
        }
    }
}
