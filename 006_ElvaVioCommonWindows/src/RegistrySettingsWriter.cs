using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Provides a <see cref="SettingsWriter"/> implementation that stores setting values 
    /// via the specified registry location, using the appropriate value types and default API types.
    /// </summary>
    public class RegistrySettingsWriter : MultiScopeSettingsWriter
    {
        #region Fields

        private readonly string registryLocation;
        private readonly IRegistryAccess registryAccessor;
        private readonly Dictionary<string, string> namedKeyPaths;

        #endregion

        #region C'tor

        /// <summary>
        /// Create a new <see cref="RegistrySettingsWriter"/>.
        /// </summary>
        public RegistrySettingsWriter(IEnumerable<KeyValuePair<string, string>> namedKeyPaths, IRegistryAccess registryAccessor)
        {
            // Every entry is checked, and a later duplicate identifier overwrites the earlier key
            // path instead of throwing.
            Throw.IfNullOrEmpty(namedKeyPaths, "namedKeyPaths");

            this.registryAccessor = registryAccessor ?? throw new ArgumentNullException("registryAccessor");
            this.namedKeyPaths = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kvp in namedKeyPaths)
            {
                if (string.IsNullOrWhiteSpace(kvp.Key))
                {
                    throw new ArgumentException("Identifiers for a key path can't be null or empty.", "namedKeyPaths");
                }
                if (string.IsNullOrWhiteSpace(kvp.Value))
                {
                    throw new ArgumentException("Key paths can't be null or empty.", "namedKeyPaths");
                }
                this.namedKeyPaths[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// Create a new <see cref="RegistrySettingsWriter"/>.
        /// </summary>
        public RegistrySettingsWriter(string registryLocation, IRegistryAccess registryAccessor)
        {
            Throw.IfNullOrEmpty(registryLocation, "registryLocation");

            this.registryLocation = registryLocation;
            this.registryAccessor = registryAccessor ?? throw new ArgumentNullException("registryAccessor");
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Deletes the setting specified by <paramref name="key"/> via the protected <see cref="Microsoft.Win32.Registry"/>, 
        /// registyr key based on the specified registry key path. 
        /// </summary>
        /// <param name="key">
        /// The key specifying an unambiguous identifier for the setting to delete.
        /// </param>
        /// <remarks>
        /// The stored type of the setting specified by <paramref name="key"/> does not matter.
        /// </remarks>
        protected override void DeleteInternal(string key)
        {
            // This object came from the named-key-path constructor, so no single location exists
            // for unscoped calls.
            if (registryLocation.IsNullOrEmpty())
            {
                throw new InvalidOperationException("The registryLocation cannot be null or empty");
            }

            registryAccessor.DeleteValue(registryLocation, key);
        }

        /// <summary>
        /// Deletes the setting specified by <paramref name="key"/> via the protected <see cref="Microsoft.Win32.Registry"/>, 
        /// registry key based on the registry key path specified in <paramref name="scope"/>.
        /// </summary>
        /// <param name="scope">
        /// Specifies a key path scope within which the setting specified by <paramref name="key"/> is stored.
        /// </param>
        /// <param name="key">
        /// The key specifying an unambiguous identifier for the setting to delete.
        /// </param>
        /// <remarks>
        /// The stored type of the setting specified by <paramref name="key"/> does not matter.
        /// </remarks>
        protected override void DeleteInternal(string scope, string key)
        {
            // The scope must be one of the identifiers given to the constructor; its key path is
            // then used as the registry location.
            if (namedKeyPaths.TryGetValue(scope, out string keyPath))
            {
                registryAccessor.DeleteValue(keyPath, key);
            }
            else
            {
                throw new InvalidOperationException("The key path name does not exist in key path names");
            }
        }

        /// <summary>
        /// Sets the value of the setting specified by <paramref name="key"/> with an array of bytes <paramref name="value"/> 
        /// via the protected <see cref="Microsoft.Win32.Registry"/>, registyr key, based on the specified registry key path.
        /// </summary>
        /// <param name="key">
        /// The key specifying an unambiguous identifier for the setting to set the value of.
        /// </param>
        /// <param name="value">
        /// The value to set the setting to.
        /// </param>
        /// <remarks>
        /// If the setting does not exist in the settings store, then it will be created before setting the value. 
        /// If the setting type does not match the the type <typeparamref name="T"/> and 
        /// the implementing class cannot cast the resulting value to the correct type then the implementing class should attempt to delete the setting before re-creating
        /// it of the correct type specified in <typeparamref name="T"/> before storing the new value. If the type <typeparamref name="T"/> is not supported by the 
        /// storage provider, a <see cref="NotSupportedException"/> will be thrown.
        /// </remarks>
        protected override void SetBinaryValueInternal(string key, byte[] value)
        {
            SetValue(key, value, RegistryValueKind.Binary);
        }

        /// <summary>
        /// Sets the value of the setting specified by <paramref name="key"/> with an array of bytes <paramref name="value"/> via the protected <see cref="Microsoft.Win32.Registry"/>, 
        /// registyr key based on the registry key path specified in <paramref name="scope"/>.
        /// </summary>
        /// <param name="scope">
        /// Specifies a key path scope within which the setting specified by <paramref name="key"/> is stored.
        /// </param>
        /// <param name="key">
        /// The key specifying an unambiguous identifier for the setting to set the value of.
        /// </param>
        /// <param name="value">
        /// The value to set the setting to.
        /// </param>
        /// <remarks>
        /// If the setting does not exist in the settings store, then it will be created before setting the value. 
        /// If the setting type does not match the the type <typeparamref name="T"/> and 
        /// the implementing class cannot cast the resulting value to the correct type then the implementing class should attempt to delete the setting before re-creating
        /// it of the correct type specified in <typeparamref name="T"/> before storing the new value. If the type <typeparamref name="T"/> is not supported by the 
        /// storage provider, a <see cref="NotSupportedException"/> will be thrown.
        /// </remarks>
        protected override void SetBinaryValueInternal(string scope, string key, byte[] value)
        {
            SetValue(scope, key, value, RegistryValueKind.Binary);
        }

        /// <summary>
        /// Sets the value of the setting specified by <paramref name="key"/> with the value <paramref name="value"/> 
        /// via the protected <see cref="Microsoft.Win32.Registry"/>, registry key, based on the specified registry key path.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the value to set the specified setting to. The specified type must supported by the primitive type system, otherwise a <see cref="NotSupportedException"/> will be thrown. Supported types
        /// are as follows: 
        /// <list type="bullet">
        /// <item>
        /// <description>
        /// <see cref="Int32"/>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <see cref="Boolean"/>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <see cref="DateTime"/>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <see cref="TimeSpan"/>
        /// </description>
        /// </item>
        /// Other primitive types can be stored as strings utilising the standard <see cref="Convert.ToString(object)"/> method.
        /// </list>
        /// </typeparam>
        /// <param name="key">
        /// The key specifying an unambiguous identifier for the setting to set the value of.
        /// </param>
        /// <param name="value">
        /// The value to set the setting to.
        /// </param>
        /// <remarks>
        /// If the setting does not exist in the settings store, then it will be created before setting the value. 
        /// If the setting type does not match the the type <typeparamref name="T"/> and 
        /// the implementing class cannot cast the resulting value to the correct type then the implementing class should attempt to delete the setting before re-creating
        /// it of the correct type specified in <typeparamref name="T"/> before storing the new value. If the type <typeparamref name="T"/> is not supported by the 
        /// storage provider, a <see cref="NotSupportedException"/> will be thrown.
        /// </remarks>
        protected override void SetValueInternal<T>(string key, T value)
        {
            // A bool is stored as a DWord, which the registry keeps as 0 or 1; an Int32 is stored
            // as it is.
            if (value is Int32 || value is Boolean)
            {
                SetValue(key, value, RegistryValueKind.DWord);
            }
            else if (value is DateTime || value is TimeSpan)
            {
                // Dates and time spans are stored as text, so reading them back needs parsing that
                // matches ConvertToString's format.
                SetValue(key, ConvertToString(value), RegistryValueKind.String);
            }
            else
            {
                // A null value fails the type tests and reaches this line, where value.GetType()
                // throws NullReferenceException rather than NotSupportedException.
                throw new NotSupportedException("Unable to store value for setting " + key + " because its type " + value.GetType().FullName + " is not supported by the registry");
            }
        }

        /// <summary>
        /// Strings bypass the type check above and are always stored as RegistryValueKind.String.
        /// </summary>
        protected override void SetValueInternal(string key, string value)
        {
            SetValue(key, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Sets the value of the setting specified by <paramref name="key"/> with the value <paramref name="value"/> via the protected <see cref="Microsoft.Win32.Registry"/>, 
        /// registry key, based on the registry key path specified in <paramref name="scope"/>.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the value to set the specified setting to. The specified type must supported by the primitive type system, otherwise a <see cref="NotSupportedException"/> will be thrown. Supported types
        /// are as follows: 
        /// <list type="bullet">
        /// <item>
        /// <description>
        /// <see cref="Int32"/>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <see cref="Boolean"/>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <see cref="DateTime"/>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <see cref="TimeSpan"/>
        /// </description>
        /// </item>
        /// Other primitive types can be stored as strings utilising the standard <see cref="Convert.ToString(object)"/> method.
        /// </list>
        /// </typeparam>
        /// <param name="scope">
        /// Specifies a key path scope within which the setting specified by <paramref name="key"/> is stored.
        /// </param>
        /// <param name="key">
        /// The key specifying an unambiguous identifier for the setting to set the value of.
        /// </param>
        /// <param name="value">
        /// The value to set the setting to.
        /// </param>
        /// <remarks>
        /// If the setting does not exist in the settings store, then it will be created before setting the value. 
        /// If the setting type does not match the the type <typeparamref name="T"/> and 
        /// the implementing class cannot cast the resulting value to the correct type then the implementing class should attempt to delete the setting before re-creating
        /// it of the correct type specified in <typeparamref name="T"/> before storing the new value. If the type <typeparamref name="T"/> is not supported by the 
        /// storage provider, a <see cref="NotSupportedException"/> will be thrown.
        /// </remarks>
        protected override void SetValueInternal<T>(string scope, string key, T value)
        {
            // Same type mapping as the unscoped overload; keep both in step when supporting a new
            // type.
            if (value is Int32 || value is Boolean)
            {
                SetValue(scope, key, value, RegistryValueKind.DWord);
            }
            else if (value is DateTime || value is TimeSpan)
            {
                SetValue(scope, key, ConvertToString(value), RegistryValueKind.String);
            }
            else
            {
                throw new NotSupportedException("Unable to store value for setting " + key + " because its type " + value.GetType().FullName + " is not supported by the registry");
            }
        }

        protected override void SetValueInternal(string scope, string key, string value)
        {
            SetValue(scope, key, value, RegistryValueKind.String);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets the value of the setting specified by <paramref name="key"/> with the value <paramref name="value"/> via the protected <see cref="Microsoft.Win32.Registry"/>, 
        /// registry key, based on the specified registry key path with the specified value type <paramref name="valueKind"/>.
        /// </summary>
        /// <param name="key">
        /// The key specifying an unambiguous identifier for the setting to set the value of.
        /// </param>
        /// <param name="value">
        /// The value to set the setting to.
        /// </param>
        /// <param name="valueKind">
        /// The value type to specify when setting the setting to value <paramref name="value"/>.
        /// </param>
        private void SetValue(string key, object value, RegistryValueKind valueKind)
        {
            // Guards the unscoped overloads when only named key paths were configured.
            if (registryLocation.IsNullOrEmpty())
            {
                throw new InvalidOperationException("The registryLocation cannot be null or empty");
            }

            registryAccessor.SetValue(registryLocation, key, value, valueKind);
        }

        /// <summary>
        /// Sets the value of the setting specified by <paramref name="key"/> with the value <paramref name="value"/> via the protected <see cref="Microsoft.Win32.Registry"/>, 
        /// registry key, based on the specified registry key path <paramref name="keyPathName"/> with the specified value type <paramref name="valueKind"/>.
        /// </summary>
        /// <param name="keyPathName">
        /// Specifies a key path scope within which the setting specified by <paramref name="key"/> is stored.
        /// </param>
        /// <param name="key">
        /// The key specifying an unambiguous identifier for the setting to set the value of.
        /// </param>
        /// <param name="value">
        /// The value to set the setting to.
        /// </param>
        /// <param name="valueKind">
        /// The value type to specify when setting the setting to value <paramref name="value"/>.
        /// </param>
        private void SetValue(string keyPathName, string key, object value, RegistryValueKind valueKind)
        {
            // An unknown key path name throws rather than falling back to the single registry
            // location.
            if (namedKeyPaths.TryGetValue(keyPathName, out string keyPath))
            {
                registryAccessor.SetValue(keyPath, key, value, valueKind);
            }
            else
            {
                throw new InvalidOperationException("The key path name does not exist in key path names");
            }
        }

        #endregion
    }
}
