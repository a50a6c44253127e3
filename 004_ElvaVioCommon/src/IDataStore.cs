namespace ElvaVio.Common
{
    /// <summary>
    /// Defines behaviour for a data store.
    /// </summary>
    public interface IDataStore
    {
        /// <summary>
        /// Stores the specified data.
        /// </summary>
        /// <param name="data">The data to store.</param>
        void Store(byte[] data);

        /// <summary>
        /// Restores the stored data.
        /// </summary>
        /// <returns>The restored data.</returns>
        byte[] Restore();

        /// <summary>
        /// Clears the stored data.
        /// </summary>
        void Clear();
    }
}
