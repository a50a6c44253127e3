using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// This interface represents an instance of an <see cref="IObjectSettingsProvider"/> that has the ability to do the following:
    /// <list type="bullet">
    /// <item><see cref="SettingsUpdated"/> event signified that the settings have been updated by some other external agent.</item>
    /// <item><see cref="IObjectSettingsProvider.GetObjectValue{T}(string)"/> reads a value at the given key</item>
    /// <item><see cref="IObjectSettingsProvider.GetObjectValue{T}(string, T)"/> reads a value at the given key with a default value.</item>
    /// <item><see cref="DoSettingsExist"/> to determine if settings previously exist.</item>
    /// </list>
    /// </summary>
    public interface IPersistedSettingsProvider : IObjectSettingsProvider, ISettingsProvider
    {
        /// <summary>
        /// Because settings in <see cref="IObjectSettingsProvider"/> are not serializable, the settings could have been modified by some other external agent. If settings provider has the same
        /// name/path as another persisted settings provider in a different process, then there could be a scenario where the other provider just updated its settings. In this case, all subscribers
        /// to this event receive a notification.
        /// </summary>
        event EventHandler SettingsUpdated;

        /// <summary>
        /// Determines if the settings for this persisted settings provider exist. 
        /// </summary>
        bool DoSettingsExist();
    }
}
