namespace ElvaVio.Common
{
    /// <summary>
    /// Base class of a client that keeps its own settings: it reads them through
    /// <see cref="SettingsProvider"/> and writes them through <see cref="SettingsWriter"/>.
    /// </summary>
    public abstract class SettingsClient : ISettingsClient
    {
        /// <summary>
        /// The store the settings are read from.
        /// </summary>
        protected abstract IPersistedSettingsProvider SettingsProvider { get; }

        /// <summary>
        /// The store the settings are written to; null for a client that only reads.
        /// </summary>
        protected abstract IPersistedSettingsWriter SettingsWriter { get; }

        /// <summary>
        /// True while <see cref="Save"/> writes the settings.
        /// </summary>
        protected bool IsSaving { get; private set; }

        public bool DoSettingsExist()
        {
            return this.SettingsProvider.DoSettingsExist();
        }

        /// <summary>
        /// Commits the values set since the last save.
        /// </summary>
        public virtual void Save()
        {
            this.IsSaving = true;
            try
            {
                this.SettingsWriter?.Save();
            }
            finally
            {
                this.IsSaving = false;
            }
        }

        protected T GetValue<T>(string key, T defaultValue) where T : struct
        {
            return this.SettingsProvider.GetValue(key, defaultValue);
        }

        protected string GetValue(string key, string defaultValue)
        {
            return this.SettingsProvider.GetValue(key, defaultValue);
        }

        protected T GetObjectValue<T>(string key, T defaultValue) where T : class
        {
            return this.SettingsProvider.GetObjectValue(key, defaultValue);
        }

        protected void SetValue<T>(string key, T value) where T : struct
        {
            this.SettingsWriter?.SetValue(key, value);
        }

        protected void SetValue(string key, string value)
        {
            this.SettingsWriter?.SetValue(key, value);
        }

        protected void SetObjectValue<T>(string key, T value) where T : class
        {
            this.SettingsWriter?.SetObjectValue(key, value);
        }
    }
}
