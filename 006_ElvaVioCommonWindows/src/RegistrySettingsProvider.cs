/*
 * Reads settings from Windows registry keys through an IRegistryAccess, so every registry read
 * goes through that interface. Unscoped reads go through GetValueInternal, which asks each key
 * path in list order, returns the first non-null value, then falls back to the seeded values and
 * finally the caller's default. Scoped reads exist only when the provider is built from named key
 * paths: the scope name selects a ScopeSettingsProvider that reads that one key, with no fallback.
 * The key path list and the scope dictionary are filled in the constructors, and the shown code
 * changes neither afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace ElvaVio.Common.Windows
{
    /// <summary>
    /// Provides a <see cref="SettingsProvider"/> implementation that reads setting values from registry keys.
    /// Unscoped reads search the key paths in the order given and then the seeded values; scoped reads use
    /// the key path named by the scope, as <see cref="RegistrySettingsWriter"/> writes them.
    /// </summary>
    public class RegistrySettingsProvider : SettingsProvider, IMultiScopeSettingsProvider
    {
        #region Fields

        private readonly List<string> keyPaths;
        /// <summary>
        /// Only the named-key-path constructor fills this; the default comparer makes scope names
        /// case-sensitive, and with the other constructors it stays empty, so every scoped read
        /// throws.
        /// </summary>
        private readonly Dictionary<string, ScopeSettingsProvider> scopes = new Dictionary<string, ScopeSettingsProvider>();
        private readonly RegistryHive registryHive;
        private readonly IRegistryAccess registryAccessor;
        /// <summary>
        /// Null unless the seeded constructor supplied it; GetValueInternal checks for null before
        /// searching it.
        /// </summary>
        private readonly KeyValuePairEnumerable<string, object> seededValues;

        #endregion

        #region C'tor

        /// <summary>
        /// Create a new <see cref="RegistrySettingsProvider"/> that reads from the key paths under HKEY_CURRENT_USER.
        /// </summary>
        public RegistrySettingsProvider(IEnumerable<string> keyPaths, IRegistryAccess registryAccessor)
        {
            Throw.IfNullOrEmpty(keyPaths, "keyPaths");

            // Copies the sequence once, so the search order is fixed at construction.
            this.keyPaths = keyPaths.ToList();
            this.registryHive = RegistryHive.CurrentUser;
            this.registryAccessor = registryAccessor ?? throw new ArgumentNullException("registryAccessor");
        }

        /// <summary>
        /// Create a new <see cref="RegistrySettingsProvider"/> that reads from the key path under HKEY_CURRENT_USER,
        /// and from the seeded values for a setting that the key does not hold.
        /// </summary>
        public RegistrySettingsProvider(string keyPath, IRegistryAccess registryAccessor, KeyValuePairEnumerable<string, object> seededValues)
        {
            this.keyPaths = new List<string>();
            // A null or empty key path leaves the list empty, so unscoped reads answer only from
            // the seeded values or the caller's default.
            if (!string.IsNullOrEmpty(keyPath))
            {
                this.keyPaths.Add(keyPath);
            }

            this.registryHive = RegistryHive.CurrentUser;
            this.registryAccessor = registryAccessor ?? throw new ArgumentNullException("registryAccessor");
            this.seededValues = seededValues;
        }

        /// <summary>
        /// Create a new <see cref="RegistrySettingsProvider"/> whose scopes are the identifiers of the key paths.
        /// </summary>
        public RegistrySettingsProvider(IEnumerable<KeyValuePair<string, string>> namedKeyPaths, RegistryHive registryHive, IRegistryAccess registryAccessor)
        {
            Throw.IfNullOrEmpty(namedKeyPaths, "namedKeyPaths");

            this.registryHive = registryHive;
            this.registryAccessor = registryAccessor ?? throw new ArgumentNullException("registryAccessor");
            this.keyPaths = new List<string>();
            // A repeated name overwrites its scope entry but adds its path again to keyPaths; for
            // ("a","X") then ("a","Y"), unscoped reads search X then Y, while scope "a" reads only
            // Y.
            foreach (KeyValuePair<string, string> kvp in namedKeyPaths)
            {
                this.keyPaths.Add(kvp.Value);
                this.scopes[kvp.Key] = new ScopeSettingsProvider(kvp.Value, registryHive, registryAccessor);
            }
        }

        #endregion

        #region IMultiScopeSettingsProvider

        public T GetValueFrom<T>(string scope, string valueName) where T : struct
        {
            // Every GetValueFrom and GetBinaryValueFrom overload resolves the scope first, so an
            // unknown or null scope throws before any registry access.
            return this.GetScope(scope).GetValue<T>(valueName);
        }

        public T GetValueFrom<T>(string scope, string valueName, T defaultValue) where T : struct
        {
            return this.GetScope(scope).GetValue(valueName, defaultValue);
        }

        public T GetValueFrom<T>(string scope, string valueName, T defaultValue, bool cacheValue) where T : struct
        {
            return this.GetScope(scope).GetValue(valueName, defaultValue, cacheValue);
        }

        public string GetValueFrom(string scope, string valueName)
        {
            return this.GetScope(scope).GetValue(valueName);
        }

        public string GetValueFrom(string scope, string valueName, string defaultValue)
        {
            return this.GetScope(scope).GetValue(valueName, defaultValue);
        }

        public string GetValueFrom(string scope, string valueName, string defaultValue, bool cacheValue)
        {
            return this.GetScope(scope).GetValue(valueName, defaultValue, cacheValue);
        }

        public byte[] GetBinaryValueFrom(string scope, string valueName)
        {
            return this.GetScope(scope).GetBinaryValue(valueName);
        }

        public byte[] GetBinaryValueFrom(string scope, string valueName, byte[] defaultValue)
        {
            return this.GetScope(scope).GetBinaryValue(valueName, defaultValue);
        }

        public byte[] GetBinaryValueFrom(string scope, string valueName, byte[] defaultValue, bool cacheValue)
        {
            return this.GetScope(scope).GetBinaryValue(valueName, defaultValue, cacheValue);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Reads the setting from the first key path that holds it, then from the seeded values.
        /// </summary>
        protected override object GetValueInternal(string valueName, object defaultValue)
        {
            foreach (string keyPath in this.keyPaths)
            {
                // Asks for null rather than the caller's default, so a missing value can be told
                // apart and the next key path tried; the caller's default applies only after all
                // paths and seeds miss.
                object value = this.registryAccessor.GetValue(keyPath, valueName, null, this.registryHive);
                if (value != null)
                {
                    return value;
                }
            }

            if (this.seededValues != null)
            {
                // A linear, case-sensitive search in which the first matching name wins, so a
                // later duplicate name is never returned.
                foreach (KeyValuePair<string, object> seededValue in this.seededValues)
                {
                    if (string.Equals(seededValue.Key, valueName, StringComparison.Ordinal))
                    {
                        return seededValue.Value;
                    }
                }
            }

            return defaultValue;
        }

        #endregion

        #region Private methods

        private ScopeSettingsProvider GetScope(string scope)
        {
            // Null is checked first because Dictionary.TryGetValue throws ArgumentNullException on
            // a null key; this way a null scope gets the same InvalidOperationException as an
            // unknown one.
            if (scope != null && this.scopes.TryGetValue(scope, out ScopeSettingsProvider provider))
            {
                return provider;
            }

            throw new InvalidOperationException("The key path name does not exist in key path names");
        }

        #endregion

        /// <summary>
        /// Reads the settings of one registry key.
        /// </summary>
        private sealed class ScopeSettingsProvider : SettingsProvider
        {
            private readonly string keyPath;
            private readonly RegistryHive registryHive;
            private readonly IRegistryAccess registryAccessor;

            public ScopeSettingsProvider(string keyPath, RegistryHive registryHive, IRegistryAccess registryAccessor)
            {
                this.keyPath = keyPath;
                this.registryHive = registryHive;
                this.registryAccessor = registryAccessor;
            }

            protected override object GetValueInternal(string valueName, object defaultValue)
            {
                // Passes the caller's default straight to the accessor, so a value missing from
                // this key returns that default without trying other key paths or seeded values.
                return this.registryAccessor.GetValue(this.keyPath, valueName, defaultValue, this.registryHive);
            }
        }
    }
}
