namespace ElvaVio.Common.Office
{
    /// <summary>
    /// What was found of the Office program that runs the add-in.
    /// </summary>
    public enum OfficeStatus
    {
        /// <summary>
        /// No Office executable was found.
        /// </summary>
        NotInstalled,

        /// <summary>
        /// The Office executable is older than the oldest supported version.
        /// </summary>
        Unsupported,

        /// <summary>
        /// The Office executable is a supported version.
        /// </summary>
        Supported
    }
}
