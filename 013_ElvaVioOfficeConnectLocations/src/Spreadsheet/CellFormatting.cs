namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
  /// <summary>
  /// Zero is None, so an unset field or the two-argument CellValueItem constructor means no
  /// formatting.
  /// </summary>
  public enum CellFormatting
  {
    None = 0,
    Text = 1,
    Label = 2,

    /// <summary>
    /// Another name of None.
    /// </summary>
    Default = None
  }
}
