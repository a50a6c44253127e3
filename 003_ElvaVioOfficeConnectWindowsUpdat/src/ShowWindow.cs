namespace ElvaVio.OfficeConnect.Windows.UpdateLauncher
{
    /// <summary>
    /// Commands for console window.
    /// </summary>
    enum ShowWindow
    {
        /// <summary>
        /// Hidden window.
        /// </summary>
        Hide = 0,

        /// <summary>
        /// Show the window.
        /// </summary>
        Show = 5,
    }
}
