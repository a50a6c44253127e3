namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
    /// <summary>
    /// Base of the spreadsheet location infos. It holds the identity of each kind of spreadsheet
    /// place and the categories that keep groups of locations apart.
    /// </summary>
    public abstract class LocationInfo : ILocationInfo
    {
        public static readonly LocationInfoIdentity BookLocationInfoIdentity = new SpreadsheetLocationInfoIdentity(LocationType.Book);
        public static readonly LocationInfoIdentity SheetLocationInfoIdentity = new SpreadsheetLocationInfoIdentity(LocationType.Sheet);
        public static readonly LocationInfoIdentity ColumnLocationInfoIdentity = new SpreadsheetLocationInfoIdentity(LocationType.Column);
        public static readonly LocationInfoIdentity RowLocationInfoIdentity = new SpreadsheetLocationInfoIdentity(LocationType.Row);
        public static readonly LocationInfoIdentity CellLocationInfoIdentity = new SpreadsheetLocationInfoIdentity(LocationType.Cell);
        public static readonly LocationInfoIdentity CellReferenceLocationInfoIdentity = new SpreadsheetLocationInfoIdentity(LocationType.CellReference);

        /// <summary>
        /// The category of locations that belong to report definitions.
        /// </summary>
        public static readonly LocationCategory DefaultLocationCategory = new LocationCategory("DefaultLocations");

        public static readonly LocationCategory HighlightCategory = new LocationCategory("HighlightLocations");

        public static readonly LocationCategory SuppressionCategory = new LocationCategory("SuppressionLocations");

        public static readonly LocationCategory SetValuesCategory = new LocationCategory("SetValuesLocations");

        public abstract LocationInfoIdentity Identity { get; }

        /// <summary>
        /// Gets the identity of the place the info points at; for most infos that is their own.
        /// </summary>
        public virtual LocationInfoIdentity TargetIdentity => this.Identity;

        public virtual LocationCategory Category => DefaultLocationCategory;
    }
}
