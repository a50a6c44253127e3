namespace ElvaVio.OfficeConnect.Windows
{
    /// <summary>
    /// Represents the result of an update check
    /// </summary>
    public enum ProductUpdateCheckResult
    {
        /// <summary>
        /// No Update
        /// </summary>
        NoUpdate,

        /// <summary>
        /// Skipped
        /// </summary>
        UpdateCheckSkipped,

        /// <summary>
        /// Update Available
        /// </summary>
        UpdateAvailable,

        /// <summary>
        /// Error occurred while checking
        /// </summary>
        Error,
        /// <summary>
        /// An error more severe than Error, kept as a separate result so callers can handle it
        /// differently.
        /// </summary>
        CriticalError,

        /// <summary>
        /// The update definition could not be used; the same as <see cref="CriticalError"/>.
        /// </summary>
        IncorrectManifest = CriticalError,

        /// <summary>
        /// Skipped; the same as <see cref="UpdateCheckSkipped"/>.
        /// </summary>
        ProductUpdateSkipped = UpdateCheckSkipped
    }
}
