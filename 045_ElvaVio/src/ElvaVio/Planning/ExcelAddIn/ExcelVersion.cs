namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// The numeric values are Excel's major version numbers, so a reported version can be cast
    /// straight to this enum.
    /// </summary>
    internal enum ExcelVersion
    {
        Unknown = 0, // Unknown version -- shouldn't see this in practice
        Excel2010 = 14, // http://en.wikipedia.org/wiki/Microsoft_Office_2010#Version_history
        Excel2013 = 15, // http://en.wikipedia.org/wiki/Microsoft_Office_2013#Version_history
        Excel2016 = 16, // http://en.wikipedia.org/wiki/Microsoft_Office_2016#Version_history
        /// <summary>
        /// Versions newer than the known ones map here, which keeps them apart from Unknown.
        /// </summary>
        LaterVersion = 100 // Anything over 100 is unknown, but we won't treat it as the unknown version
    }
}
