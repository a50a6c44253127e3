namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// A location at a cell, row or column, held by its address.
    /// </summary>
    public class CellLocation : SpreadsheetLocation
    {
    }
}
