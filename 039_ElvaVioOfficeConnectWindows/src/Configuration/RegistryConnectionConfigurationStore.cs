/*
 * Loads preset connections from a registry key, looking in HKEY_LOCAL_MACHINE first and then in
 * HKEY_CURRENT_USER. LoadConnections first asks CheckSeededConnections which hive holds the key
 * and whether its LastUpdated stamp is newer than the caller's date. Only after that does
 * GetConnections open the key, read the two flags, and turn each subkey except CommonProperties
 * into a connection whose properties are that subkey's values. GetConnections sets
 * RemoveUnmanagedConnections as it runs, so the property reflects only the last load that reached
 * the key.
 */
namespace ElvaVio.OfficeConnect.Windows.Configuration
{
    using ElvaVio.Connection;
    using ElvaVio.Common.Windows;
    using ElvaVio.OfficeConnect.Common.Configuration;
    using Microsoft.Win32;
    using System;
    using System.Globalization;
    using System.Linq;

    public class RegistryConnectionConfigurationStore : IConnectionConfigurationStore
    {
        public const string CommonPropertiesKeyName = "CommonProperties";
        private readonly string connectionsKeyPath;

        public const string LastUpdatedValueName = "LastUpdated";
        public const string RemoveUnmanagedValueName = "RemoveUnmanagedConnections";
        public const string RequireConnectionSelectionValueName = "RequireTenantSelection";


        public RegistryConnectionConfigurationStore(string keyPath)
        {
            if (string.IsNullOrEmpty(keyPath))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(keyPath));
            }

            connectionsKeyPath = keyPath;
        }

        public bool RemoveUnmanagedConnections { get; private set; }

        public ConnectionInfoCollection LoadConnections()
            => LoadConnections(DateTime.MinValue);

        public ConnectionInfoCollection LoadConnections(DateTime lastUpdatedDate)
        {
            // Returns null when no key exists and also when the stamp is not newer. A missing
            // stamp parses to DateTime.MinValue, which is not newer even than the MinValue used by
            // the parameterless overload.
            var (found, hive) = CheckSeededConnections(lastUpdatedDate);
            if (!found)
            {
                return null;
            }

            return GetConnections(hive);
        }

        public void SaveConnections(ConnectionInfoCollection connections)
            => throw new NotImplementedException();

        private ConnectionInfoCollection GetConnections(RegistryHive hive)
        {
            ConnectionInfoCollection result = null;

            using (var parentKey = RegistryKey.OpenBaseKey(hive, GetRegistryView(hive)))
            using (var connectionsKey = parentKey.OpenSubKey(connectionsKeyPath))
            {
                if (connectionsKey is null)
                {
                    return null;
                }

                // Convert.ToBoolean reads the raw value, so a DWORD 1 or the string "True" gives
                // true. A missing value falls back to false.
                RemoveUnmanagedConnections = Convert.ToBoolean(connectionsKey.GetValue(RemoveUnmanagedValueName, false), CultureInfo.InvariantCulture);

                result = new ConnectionInfoCollection();
                result.RequireConnectionSelection= Convert.ToBoolean(connectionsKey.GetValue(RequireConnectionSelectionValueName, false), CultureInfo.InvariantCulture);

                {
                    // The comparison is ordinal, so only the exact name CommonProperties is
                    // skipped.
                    foreach (var subkeyName in connectionsKey.GetSubKeyNames().Where(_ => !_.Equals(CommonPropertiesKeyName, System.StringComparison.Ordinal)))
                    {
                        using (var subkey = connectionsKey.OpenSubKey(subkeyName))
                        {
                            result.Add(new ConnectionInfo(subkeyName, ReadConnectionInfo(subkey)));
                        }
                    }
                }
            }

            return result;
        }

        private static ConnectionPropertyCollection ReadConnectionInfo(RegistryKey registryKey, bool isCommon = false)
        {
            var connectionInfo = new ConnectionPropertyCollection();
            string[] valueNames = registryKey.GetValueNames();
            foreach (var name in valueNames)
            {
                // Every value is stored as the text of its ToString, so a DWORD 5 becomes "5".
                string value = registryKey.GetValue(name).ToString();
                connectionInfo.Add(new ConnectionProperty(name, value));
            }

            return connectionInfo;
        }

        private (bool Found, RegistryHive hive) CheckSeededConnections(DateTime lastUpdatedDate)
        {
            bool IsTimestampNewer(RegistryHive hive)
            {
                var lastUpdatedVal = RegistryUtility.GetValue(connectionsKeyPath, LastUpdatedValueName, null, hive, GetRegistryView(hive)) as string;
                // DateTime.TryParse here uses the current culture.
                var seededLastUpdated = DateTime.TryParse(lastUpdatedVal, out var dt) ? dt : DateTime.MinValue;

                return seededLastUpdated > lastUpdatedDate;
            }

            var hive = RegistryHive.LocalMachine;
            // When the LocalMachine key exists it decides the result even if its stamp is old, and
            // CurrentUser is not consulted.
            if (RegistryUtility.DoesKeyExist(hive, connectionsKeyPath, GetRegistryView(hive)))
            {
                return (IsTimestampNewer(hive), hive);
            }

            hive = RegistryHive.CurrentUser;
            // CurrentUser is used only for per-user installations, and it is read with the default
            // view.
            if (!ConfigurationInfo.Instance.IsMachineInstallation && RegistryUtility.DoesKeyExist(hive, connectionsKeyPath))
            {
                return (IsTimestampNewer(hive), hive);
            }

            return (false, RegistryHive.CurrentUser);
        }

        /// <summary>
        /// A 32-bit process on 64-bit Windows would otherwise see the redirected 32-bit
        /// LocalMachine view. Registry64 makes it read the native keys instead.
        /// </summary>
        private static RegistryView GetRegistryView(RegistryHive hive)
            => hive == RegistryHive.LocalMachine && Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess
                ? RegistryView.Registry64
                : RegistryView.Default;
    }
}
