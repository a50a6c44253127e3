namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// A location that stands for a whole workbook.
    /// </summary>
    public class BookLocation : SpreadsheetLocation
    {
    }
}
