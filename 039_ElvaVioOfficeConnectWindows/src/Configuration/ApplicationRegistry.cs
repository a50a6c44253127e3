/*
 * Reads and writes the product's per-user settings through three named registry roots: Shared,
 * Install and Application. Initialize must run first, because it picks the product's root paths
 * from the identity, pairs each name with a path, and builds the settings provider and writer that
 * all the getters and setters use. The Get, Set and Delete methods other than the shared pair
 * throw InvalidOperationException before Initialize has run. Each of those methods passes its
 * value name to GetRegistrySource, which sends the update-related names to Install and every other
 * name to Application, while the shared boolean pair always targets Shared.
 */
namespace ElvaVio.OfficeConnect.Windows.Configuration
{
    using ElvaVio.Common;
    using ElvaVio.Common.Windows;
    using ElvaVio.OfficeConnect.Common;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public static class ApplicationRegistry
    {
        /// <summary>
        /// Subkey under the shared root that holds the preset connections.
        /// </summary>
        private const string ConnectionsKeyName = "Connections";
        /// <summary>
        /// The next three constants are labels, not registry paths. Initialize pairs each label
        /// with a path, and the readers and writers pass the label to say which path they mean.
        /// </summary>
        private const string ApplicationRegistryKeyName = "Application";
        private const string SharedRegistryKeyName = "Shared";
        private const string InstallRegistryKeyName = "Install";
        /// <summary>
        /// The two product roots. Initialize copies one of them into both applicationRegistryKey
        /// and applicationInstallRegistrykey.
        /// </summary>
        private const string ReportingRegistryKey = @"Software\ElvaVio\OfficeConnect";
        private const string PlanningRegistryKey = @"SOFTWARE\ElvaVio\Planning for Excel";
        public const string SharedRegistryKey = @"SOFTWARE\ElvaVio";
        /// <summary>
        /// Both stay null until Initialize runs, and each later call to Initialize replaces them.
        /// The null checks in the getters and setters rely on this.
        /// </summary>
        private static RegistrySettingsProvider registrySettingsProvider;
        private static RegistrySettingsWriter registrySettingsWriter;
        /// <summary>
        /// These start at the reporting root, so an identity that falls through Initialize's switch
        /// still gets usable paths: the defaults, or whatever an earlier call set.
        /// </summary>
        private static string applicationRegistryKey = ReportingRegistryKey;
        private static string applicationInstallRegistrykey = ReportingRegistryKey;

        /// <summary>
        /// Preset connections live under the shared key, giving SOFTWARE\ElvaVio\Connections, so
        /// both products read the same presets.
        /// </summary>
        public static string DefaultSeededConnectionsRegistryKeyPath { get; } = Path.Combine(SharedRegistryKey, ConnectionsKeyName);

        /// <summary>
        /// Value names to pass to the getters and setters. Names listed in updateKeys are stored
        /// under the Install key and all the others under the Application key.
        /// </summary>
        public static class Entry
        {
            public static string SuppressWorkbookOpenOverride => "SuppressWorkbookOpenOverride";

            public static string EnableCustomAutomationPeers => "EnableCustomAutomationPeers";

            public static string DataAdapterId => "DataAdapterId";

            public static string AcceptedLicenseAgreement => "AcceptedEULA";

            public static string TraceLevel => "TraceLevel";

            public static string AdaptivePlanningUserName => "AdaptivePlanningUserName";

            public static string AdaptivePlanningPassword => "AdaptivePlanningPassword";

            public static string DebugDefinitionOutputPath => "DebugDefinitionOutputPath";

            public static string EnableDebugFeatures => "EnableDebugFeatures";

            public static string Credential => "e338e3d5-aaaf-4790-9374-06ccb3fc2217";

            public static string LastActive => "9b0f46f0-6bd8-4b47-bd56-5b7291f3fcec";

            public static string IsDataSessionActive => "IsDataSessionActive";

            public static string UpdateUrl => "UpdateUrl";

            [Obsolete("Warning: DO NOT USE THIS! Please use the UpdateData registry name instead. We're keeping it here since we still need to execute cleanup logic that uses this registry name")]
            public static string UpdateCheckInfo => "UpdateCheckInfo";

            public static string UpdateCheckInterval => "UpdateCheckInterval";

            public static string UpdateData => "UpdateData";

            public static string PresentationTimeout => "PresentationTimeoutInMinutes";

            /// <summary>
            /// nameof gives the member's own name, so the stored value is called
            /// EnableCustomHttpHeader. Renaming the member therefore renames the registry value as
            /// well.
            /// </summary>
            public static string EnableCustomHttpHeader => nameof(EnableCustomHttpHeader);

            public static readonly string EnableWebViewDebugTools = nameof(EnableWebViewDebugTools);
        }

        /// <summary>
        /// Picks the registry roots for the product. An unknown identity keeps whatever roots were
        /// set before. A subkey name moves only the install key below the product root, for example
        /// Software\ElvaVio\OfficeConnect\Beta for "Beta".
        /// </summary>
        public static void Initialize(ProductIdentity identity, string subkeyName)
        {
            switch (identity)
            {
                case ProductIdentity.OfficeConnect:
                    applicationRegistryKey = ReportingRegistryKey;
                    applicationInstallRegistrykey = string.IsNullOrEmpty(subkeyName) ? ReportingRegistryKey : Path.Combine(ReportingRegistryKey, subkeyName);
                    break;
                case ProductIdentity.PlanningForExcel:
                    applicationRegistryKey = PlanningRegistryKey;
                    applicationInstallRegistrykey = string.IsNullOrEmpty(subkeyName) ? PlanningRegistryKey : Path.Combine(PlanningRegistryKey, subkeyName);
                    break;
                default:
                    break;
            }

            // The labels in this list must match the ones that GetRegistrySource and the shared
            // methods pass. Install and Application can point to the same path when no subkey name
            // is given.
            var registryKeys = new List<KeyValuePair<string, string>>
            {
                KeyValuePair.Create(SharedRegistryKeyName, SharedRegistryKey),
                KeyValuePair.Create(InstallRegistryKeyName, applicationInstallRegistrykey),
                KeyValuePair.Create(ApplicationRegistryKeyName, applicationRegistryKey),
            };

            // The provider and the writer share this one RegistryAccess instance.
            var registryAccess = new RegistryAccess();

            // Reads are made against HKEY_CURRENT_USER.
            registrySettingsProvider = new RegistrySettingsProvider(registryKeys, RegistryHive.CurrentUser, registryAccess);
            registrySettingsWriter = new RegistrySettingsWriter(registryKeys, registryAccess);
        }

        /// <summary>
        /// Writes under the key that GetRegistrySource picks, so for example UpdateUrl goes to
        /// Install and TraceLevel goes to Application.
        /// </summary>
        public static void SetStringValue(string name, string value)
        {
            if (registrySettingsWriter is null)
            {
                throw new InvalidOperationException("The registry settings writer does not exist");
            }

            registrySettingsWriter.SetValueOf(GetRegistrySource(name), name, value);
        }

        public static void SetBinaryValue(string name, byte[] value)
        {
            if (registrySettingsWriter is null)
            {
                throw new InvalidOperationException("The registry settings writer does not exist");
            }

            // A null byte array deletes the value instead of writing it. The delete goes through
            // the key that GetRegistrySource picks for the name.
            if (value is null)
            {
                DeleteValue(name);
                return;
            }

            registrySettingsWriter.SetValueOf(GetRegistrySource(name), name, value);
        }

        /// <summary>
        /// Routed the same way as the string setter. Only the type of the stored value differs.
        /// </summary>
        public static void SetIntValue(string name, int value)
        {
            if (registrySettingsWriter is null)
            {
                throw new InvalidOperationException("The registry settings writer does not exist");
            }

            registrySettingsWriter.SetValueOf(GetRegistrySource(name), name, value);
        }

        public static void SetBooleanValue(string name, bool value)
        {
            if (registrySettingsWriter is null)
            {
                throw new InvalidOperationException("The registry settings writer does not exist");
            }

            registrySettingsWriter.SetValueOf(GetRegistrySource(name), name, value);
        }

        /// <summary>
        /// Passes null as the default value to the provider.
        /// </summary>
        public static string GetStringValue(string name)
            => GetStringValue(name, null);

        public static string GetStringValue(string name, string defaultValue)
        {
            // The name is checked before initialization, so an empty name gives ArgumentException
            // even when Initialize has not run.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }

            if (registrySettingsProvider is null)
            {
                throw new InvalidOperationException("The registry settings provider does not exist");
            }

            return registrySettingsProvider.GetValueFrom(GetRegistrySource(name), name, defaultValue);
        }

        public static byte[] GetBinaryValue(string name)
            => GetBinaryValue(name, null);

        public static byte[] GetBinaryValue(string name, byte[] defaultValue)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }

            if (registrySettingsProvider is null)
            {
                throw new InvalidOperationException("The registry settings provider does not exist");
            }

            return registrySettingsProvider.GetBinaryValueFrom(GetRegistrySource(name), name, defaultValue);
        }

        /// <summary>
        /// Passes 0 as the default value to the provider.
        /// </summary>
        public static int GetIntValue(string name)
            => GetIntValue(name, default(int));

        public static int GetIntValue(string name, int defaultValue)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(name));
            }

            if (registrySettingsProvider is null)
            {
                throw new InvalidOperationException("The registry settings provider does not exist");
            }

            return registrySettingsProvider.GetValueFrom(GetRegistrySource(name), name, defaultValue);
        }

        public static bool GetBooleanValue(string name)
            => GetBooleanValue(name, false);
        /// <summary>
        /// Unlike the other getters, this method checks only that Initialize has run. The name goes
        /// straight to GetRegistrySource and the provider.
        /// </summary>
        public static bool GetBooleanValue(string name, bool defaultValue)
        {
            if (registrySettingsProvider is null)
            {
                throw new InvalidOperationException("The registry settings provider does not exist");
            }

            return registrySettingsProvider.GetValueFrom(GetRegistrySource(name), name, defaultValue);
        }

        /// <summary>
        /// Deletes from the key that GetRegistrySource picks for the name, so update values are
        /// removed from Install and all others from Application.
        /// </summary>
        public static void DeleteValue(string name)
            => DeleteValue(GetRegistrySource(name), name);

        /// <summary>
        /// Reads from Shared whatever the name is, without going through GetRegistrySource. A
        /// FormatException raised during the read returns defaultValue instead of propagating.
        /// </summary>
        public static bool GetSharedBooleanValue(string name, bool defaultValue)
        {
            try
            {
                return registrySettingsProvider.GetValueFrom(SharedRegistryKeyName, name, defaultValue);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes to Shared whatever the name is, without going through GetRegistrySource.
        /// </summary>
        public static void SetSharedBooleanValue(string name, bool value)
            => registrySettingsWriter.SetValueOf(SharedRegistryKeyName, name, value);

        /// <summary>
        /// Names stored under Install. The HashSet uses the default case-sensitive string
        /// comparison, so "updateurl" is not in the set and would be routed to Application.
        /// </summary>
        private static readonly HashSet<string> updateKeys = new HashSet<string>() {
            Entry.UpdateUrl,
            Entry.UpdateCheckInfo,
            Entry.UpdateData,
            Entry.UpdateCheckInterval
        };

        /// <summary>
        /// Returns a label, not a path. For example, UpdateData gives Install and
        /// EnableDebugFeatures gives Application.
        /// </summary>
        private static string GetRegistrySource(string valueName)
        {
            if (updateKeys.Contains(valueName))
            {
                return InstallRegistryKeyName;
            }
            else
            {
                return ApplicationRegistryKeyName;
            }
        }

        /// <summary>
        /// keyPath receives a label such as Install or Application, which the writer resolves
        /// through the list built in Initialize.
        /// </summary>
        private static void DeleteValue(string keyPath, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(name));
            }

            if (registrySettingsWriter is null)
            {
                throw new InvalidOperationException("The registry settings writer does not exist");
            }

            registrySettingsWriter.DeleteFrom(keyPath, name);
        }
    }
}
