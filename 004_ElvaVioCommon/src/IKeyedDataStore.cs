namespace ElvaVio.Common
{
    /// <summary>
    /// Interface for a general purpose data store. Supports storing, resotring and deleting of byte[] using the
    /// supplied key.
    /// </summary>
    public interface IKeyedDataStore
    {
        /// <summary>
        /// Stores data in the store using the supplied key.
        /// </summary>
        /// <param name="key">The key to use when storing the data.</param>
        /// <param name="data">The data to store.</param>
        void Store(string key, byte[] data);

        /// <summary>
        /// Restores the data from the store using the supplied key.
        /// </summary>
        /// <param name="key">The key to use when restoring the data.</param>
        /// <returns>The data that was stored for the supplied key.</returns>
        /// <remarks>If the supplied key is not found then null will be returned.</remarks>
        byte[] Restore(string key);

        /// <summary>
        /// Removes data from the store using the supplied key.
        /// </summary>
        /// <param name="key">The key to use when removing the data.</param>
        void Remove(string key);

        /// <summary>
        /// Clears all the data from the store.
        /// </summary>
        void Clear();
    }
}
