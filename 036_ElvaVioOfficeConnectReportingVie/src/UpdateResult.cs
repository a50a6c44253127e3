namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Result of attempting an update.
    /// </summary>
    public enum UpdateResult
    {
        /// <summary>
        /// Update was not handled for some reason.
        /// </summary>
        None,

        /// <summary>
        /// Update was skipped by the current configuration.
        /// </summary>
        Skipped,

        /// <summary>
        /// Update was already being handled.
        /// </summary>
        IsUpdating,

        /// <summary>
        /// Update was skipped and mandatory install is configured.
        /// </summary>
        SkippedMandatoryInstall,

        /// <summary>
        /// Update encountered a critical error.
        /// </summary>
        IsCriticalError
    }
}
