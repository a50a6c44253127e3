namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Represents the way we restrict data entry on an account.
    /// </summary>
    public enum AccountDataEntryType
    {
        /// <summary>
        /// Account cannot be found.
        /// </summary>
        None,

        /// <summary>
        /// Standard account, not an input or cube account.
        /// </summary>
        Standard,

        /// <summary>
        /// Cube account.
        /// </summary>
        Cube
    }
}
