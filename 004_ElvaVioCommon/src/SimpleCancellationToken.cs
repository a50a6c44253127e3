namespace ElvaVio.Common
{
    /// <summary>
    /// Lets a callee tell its caller that the operation should not go on.
    /// </summary>
    public class SimpleCancellationToken
    {
        /// <summary>
        /// True once <see cref="Cancel"/> has been called.
        /// </summary>
        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            this.IsCanceled = true;
        }
    }
}
