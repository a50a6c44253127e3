namespace ElvaVio.Connection
{
    /// <summary>
    /// A <see cref="ConnectionPropertyMetadata"/> for the data source type.
    /// </summary>
    public class DataSourceConnectionPropertyMetaData : ListConnectionPropertyMetaData<int, string>
    {
        /// <summary>
        /// Creates a new instance of <see cref="DataSourceConnectionPropertyMetaData"/>.
        /// </summary>
        /// <param name="propertyKey">The property key.</param>
        /// <param name="displayLabel">The display label.</param>
        /// <param name="items">The source items.</param>
        public DataSourceConnectionPropertyMetaData(string propertyKey, string displayLabel, ListItemCollection<int, string> items) :
            base(propertyKey, displayLabel, items)
        {
        }
    }
}
