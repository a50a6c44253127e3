namespace ElvaVio.OfficeConnect.Windows
{
    /// <summary>
    /// Outcome of an update attempt. None, the default value, means that nothing was applied.
    /// </summary>
    public enum ProductUpdateResult
    {
        /// <summary>
        /// There was no update applied
        /// </summary>
        None,

        /// <summary>
        /// There is currently an update in progress
        /// </summary>
        Updating,

        /// <summary>
        /// The update was postponed
        /// </summary>
        Postponed,

        /// <summary>
        /// The update failed
        /// </summary>
        Failed,

        /// <summary>
        /// The update was canceled
        /// </summary>
        Canceled,

        /// <summary>
        /// The update process had an error
        /// </summary>
        Error,

        /// <summary>
        /// The update installation was started; the same as <see cref="Updating"/>.
        /// </summary>
        Initiated = Updating,

        /// <summary>
        /// The user did not go on with the update; the same as <see cref="Canceled"/>.
        /// </summary>
        SkippedByUser = Canceled
    }
}
