using Microsoft.Win32;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Provides access to values of the Windows Registry.
    /// </summary>
    public interface IRegistryAccess
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The value to return when the key or the value does not exist.</param>
        /// <param name="registryHive">The registry hive.</param>
        /// <returns>Value.</returns>
        object GetValue(string keyPath, string name, object defaultValue, RegistryHive registryHive);

        /// <summary>
        /// Sets the value under HKEY_CURRENT_USER, creating the key when it does not exist.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueKind">The value kind.</param>
        void SetValue(string keyPath, string name, object value, RegistryValueKind valueKind);

        /// <summary>
        /// Deletes the value under HKEY_CURRENT_USER.
        /// </summary>
        /// <param name="keyPath">The key path.</param>
        /// <param name="name">The name.</param>
        void DeleteValue(string keyPath, string name);
    }
}
