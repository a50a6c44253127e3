using Microsoft.Win32;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Provides access to values of the Windows Registry through <see cref="RegistryUtility"/>.
    /// </summary>
    public class RegistryAccess : IRegistryAccess
    {
        /// <inheritdoc/>
        public object GetValue(string keyPath, string name, object defaultValue, RegistryHive registryHive)
        {
            return RegistryUtility.GetValue(keyPath, name, defaultValue, registryHive);
        }

        /// <inheritdoc/>
        public void SetValue(string keyPath, string name, object value, RegistryValueKind valueKind)
        {
            RegistryUtility.SetValue(keyPath, name, value, valueKind);
        }

        /// <inheritdoc/>
        public void DeleteValue(string keyPath, string name)
        {
            RegistryUtility.DeleteValue(keyPath, name);
        }
    }
}
