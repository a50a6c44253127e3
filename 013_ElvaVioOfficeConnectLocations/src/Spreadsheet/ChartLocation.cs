namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// A location that stands for a chart of a worksheet. A chart has no cell, so it never
    /// replaces the cell location of a part.
    /// </summary>
    public class ChartLocation : SpreadsheetLocation
    {
    }
}
