namespace ElvaVio.Common
{
    /// <summary>
    /// This interface represents an instance of an <see cref="IObjectSettingsWriter"/> that has the additional ability to allow the settings to be saved on command
    /// via the <see cref="Save"/> method with no parameters.
    /// </summary>
    public interface IPersistedSettingsWriter : IObjectSettingsWriter, ISettingsWriter
    {
        /// <summary>
        /// Commits all changes (i.e. writes and deletes) that have been made to non-serializable objects that have been
        /// written to this settings object.
        /// </summary>
        void Save();
    }
}
