namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Contains constants that apply throughout the entire library.
    /// </summary>
    internal static class DataAccessConstants
    {
        /// <summary>
        /// String constant for Xml Extension.
        /// </summary>
        public const string XmlFileExtension = ".xml";
    }
}
