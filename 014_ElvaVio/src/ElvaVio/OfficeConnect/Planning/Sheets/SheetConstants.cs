namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    /// <summary>
    /// A set of constants used to work with the Planning sheet.
    /// </summary>
    public static class SheetConstants
    {
        /// <summary>
        /// Sheet name value that marks a sheet as not chosen.
        /// </summary>
        public const string UnsetSheetName = "-1";
    }
}
