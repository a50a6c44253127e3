namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// A location held by a stored cell reference, which follows its cell when rows or columns
    /// move.
    /// </summary>
    public class CellReferenceLocation : SpreadsheetLocation
    {
        /// <summary>
        /// Gets the location of the cell, row or column referenced.
        /// </summary>
        public CellLocation CellLocation
        {
            get
            {
                var cellLocation = new CellLocation();
                cellLocation.Update(((CellReferenceLocationInfo)this.LocationInfo).CellLocationInfo);
                return cellLocation;
            }
        }
    }
}
