namespace ElvaVio.OfficeConnect.Reporting.Services
{
  using System;

  /// <summary>
  /// The coordinate information found for the cells of one sheet.
  /// </summary>
  public class CoordinateSheetResult : SheetResult<CoordinateInfoResult>
  {
    public CoordinateSheetResult(Guid sheetId)
      : base(sheetId)
    {
    }
  }
}
