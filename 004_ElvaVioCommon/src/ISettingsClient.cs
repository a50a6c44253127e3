namespace ElvaVio.Common
{
    /// <summary>
    /// This interface represents an instance of a client that saves its own settings.
    /// </summary>
    public interface ISettingsClient
    {
        /// <summary>
        /// Determines if the settings for this settings client exist
        /// </summary>
        bool DoSettingsExist();

        /// <summary>
        /// Saves the current settings for this settings client
        /// </summary>
        void Save();
    }
}
