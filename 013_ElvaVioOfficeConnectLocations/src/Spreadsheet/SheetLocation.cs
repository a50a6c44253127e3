namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// A location that stands for a whole worksheet.
    /// </summary>
    public class SheetLocation : SpreadsheetLocation
    {
    }
}
