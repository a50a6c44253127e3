using System.Linq;

namespace ElvaVio.Common
{
    /// <summary>
    /// This interface adds functionality to <see cref="ISettingsProvider"/> to allow for serializable objects to be stored and retrieved.
    /// </summary>
    public interface IObjectSettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// Retrieves a value under the associated scope that has the specified type. If the type does not match the stored type at the key, an exception will be
        /// thrown. This function will create a deep clone of the value associated with the key given the specified type.
        /// </summary>
        T GetObjectValue<T>(string key) where T : class;

        /// <summary>
        /// Retrieves a value under the associated scope that has the specified type. If the type does not match the stored type at the key, an exception will be
        /// thrown. This function will create a deep clone of the value associated with the key given the specified type.
        /// </summary>
        /// <param name="key">key to read from and write to</param>
        /// <param name="defaultValue">default value</param>
        T GetObjectValue<T>(string key, T defaultValue) where T : class;
    }
}
