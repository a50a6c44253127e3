namespace ElvaVio.Common
{
    /// <summary>
    /// A <see cref="ProgressStatus"/> that belongs to one item, named by its key, with a category.
    /// </summary>
    /// <typeparam name="T">The type of the key.</typeparam>
    public class KeyedDetailedProgressStatus<T> : ProgressStatus
    {
        public KeyedDetailedProgressStatus(T key, string message, ProgressStatusCategory category)
            : this(key, message, 0, category)
        {
        }

        public KeyedDetailedProgressStatus(T key, string message, int progressPercentage, ProgressStatusCategory category)
            : base(message, progressPercentage)
        {
            this.Key = key;
            this.Category = category;
        }

        /// <summary>
        /// The item that the status is about.
        /// </summary>
        public T Key { get; }

        /// <summary>
        /// The category of the progress event.
        /// </summary>
        public ProgressStatusCategory Category { get; }
    }
}
