namespace ElvaVio.Common
{
    /// <summary>
    /// Object counterpart to IObjectSettingsProvider; values written here are read back through
    /// GetObjectValue with the same key and type.
    /// </summary>
    public interface IObjectSettingsWriter : ISettingsWriter
    {
        /// <summary>
        /// Sets a serializable object under the associated scope with the specified name.
        /// </summary>
        /// <param name="key">key to to write to</param>
        /// <param name="value">value to write</param>
        void SetObjectValue<T>(string key, T value) where T : class;
    }
}
