namespace ElvaVio.OfficeConnect.Windows
{
    /// <summary>
    /// Events broadcast within the add-in. None stands for the absence of a notification, and code
    /// may rely on it being the default value, zero.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// Represents that no notification type is necessary at this time.
        /// </summary>
        None,

        /// <summary>
        /// Represents a change in sheet type.
        /// </summary>
        SheetTypeChanged,

        /// <summary>
        /// Represents a change in active task pane.
        /// </summary>
        ActiveTaskPaneChanged,

        /// <summary>
        /// Represents that the current user has logged out.
        /// </summary>
        LoggedOut,

        /// <summary>
        /// Represents that a user has logged in.
        /// </summary>
        LoggedIn
    }
}
