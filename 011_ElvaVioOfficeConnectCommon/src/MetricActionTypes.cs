namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Some of these action types are used throughout the add-ins
    /// </summary>
    public static class MetricActionTypes
    {        
        /// <summary>
        /// Raised when:
        /// - User clicks Login (window is opened)
        /// - User clicks 'Impersonate' button.
        /// </summary>
        public const string Login      = "Login";        
    }
}
