namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    public enum LocationOverrideType
    {
        /// <summary>
        /// A failed TryParse also leaves this zero value, so None cannot tell "no override" from a
        /// parse error.
        /// </summary>
        None, // Should be zero value since it can also mean error if TryParse fails. ANYONE perferming a conversion to this enum type should be aware of that subtlety 
        Row,
        Cell,
        RowAndCell,
        Page,
        FixedLocation,
        CellBlocked,
        MemberElementRestricted
    }
}
