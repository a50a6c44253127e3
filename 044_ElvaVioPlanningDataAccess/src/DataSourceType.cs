namespace ElvaVio.Planning.DataAccess
{
    /// <summary>
    /// Represents the source of the data from the server.
    /// </summary>
    public enum DataSourceType
    {
        /// <summary>
        /// Indicates that the source is either not specified or the source does not use any caching mechanism.
        /// </summary>
        None = 0,

        /// <summary>
        /// Indicates that the source is temporary and may not have the latest model. The source hosts a cache that
        /// doesn't revalidate to the latest model on the main data source.
        /// </summary>
        Temporary = 1,

        /// <summary>
        ///  Indicates that the source is the Hosting source and has the latest model.
        /// </summary>
        Main = 2
    }
}
