namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// A registry that generates unique keys for its items.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class ObjectRegistry<T> : DictionaryItemRegistry<int, T>
    {
        private int idCounter;

        /// <summary>
        /// Gets the identifier for the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// The unique key for the specified object.
        /// </returns>
        protected override int GetKeyForItem(T item)
        {
            // Keys start at 0 and rise by one for each new key; they are not reused and are not
            // safe across threads.
            return this.idCounter++;
        }
    }
}
