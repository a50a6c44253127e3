namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// Numeric values are written into XML 'type' attributes, so renumbering makes stored
    /// identities read back as other kinds.
    /// </summary>
    public enum LocationType
    {
        Unknown = 0,
        Book = 1,
        Sheet = 2,
        Column = 3,
        Row = 4,
        Cell = 5,
        CellReference = 6,

        /// <summary>
        /// The names below are other names of the kinds above, under which callers ask the user
        /// where to apply; None and SheetInvalid stand for no choice.
        /// </summary>
        None = Unknown,
        EntireRow = Row,
        EntireColumn = Column,
        RowReference = Row,
        ColumnReference = Column,
        SheetRow = Row,
        SheetColumn = Column,
        SheetCell = CellReference,
        SheetInvalid = Unknown
    }
}
